/*
 * Registers every direct child of this object as a menu, keyed by its GameObject name, and keeps
 * one of them active. Awake builds the registry, settles on a starting menu and publishes the
 * instance as Singleton. SwitchToMenu then deactivates the current menu and activates the named
 * one.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIController : MonoBehaviour
{
    public static UIController Singleton { get; protected set; }

    public GameObject CurrentMenu { get; protected set; }

    private Dictionary<string, GameObject> menus; 

    private void Awake()
    {
        if (UIController.Singleton != null) {
            Debug.LogError("More than one UIController present in the scene!");
        }
        // A later instance replaces the earlier one as Singleton; the duplicate is only logged.
        UIController.Singleton = this;
        this.CurrentMenu = null;

        this.menus = new Dictionary<string, GameObject>();
        foreach (Transform child in this.transform) {
            var go = child.gameObject;

            // Dictionary.Add throws on a duplicate key, so two children with the same name stop
            // this loop.
            this.menus.Add(child.name, go);

            if (go.activeInHierarchy) {
                // When several children start active, the last one in hierarchy order stays active
                // and the earlier ones are deactivated.
                if (this.CurrentMenu != null) {
                    Debug.LogWarning($"More than one active menu detected at startup! Overriding previous menu \"{this.CurrentMenu.name}\" with new menu \"{child.name}\"!");
                    this.CurrentMenu.SetActive(false);
                }

                this.CurrentMenu = go;
            }
        }

        if (this.menus.Count == 0) {
            Debug.LogError("No menus detected by the UIController!");
        }
        else if (this.CurrentMenu == null) {
            // Every child menu started inactive; one is picked and shown.
            var enumerator = menus.GetEnumerator();
            // Takes whichever entry the dictionary enumerates first.
            enumerator.MoveNext();
            this.CurrentMenu = enumerator.Current.Value;
            this.CurrentMenu.SetActive(true);
            Debug.LogError($"No active menu by default! Picked \"{this.CurrentMenu.name}\" at random");
        }

        Debug.Log($"Initialized UIController with {menus.Count} menus and initial active menu \"{this.CurrentMenu?.name}\"");
    }

    public void SwitchToMenu(string inName)
    {
        // An unknown name leaves the current menu shown.
        if (!this.menus.TryGetValue(inName, out GameObject destinationMenu)) {
            Debug.LogError($"Could not switch to menu \"{inName}\" as we have none by that name!");
            return;
        }

        var previousMenu = this.CurrentMenu;
        // Switching to the menu already shown deactivates and then reactivates it, so its
        // OnDisable and OnEnable run again.
        previousMenu?.SetActive(false);
        destinationMenu.SetActive(true);

        this.CurrentMenu = destinationMenu;
        Debug.Log($"Switched from menu \"{previousMenu?.name}\" to \"{destinationMenu.name}\"");
    }
}
