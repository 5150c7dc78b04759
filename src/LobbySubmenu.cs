/*
 * Base for lobby panels: holds the back-button delegate that LobbyMenu assigns and a main-menu
 * reference.
 */
using System;
using Bolt;

public abstract class LobbySubmenu : GlobalEventListener
{
    public Action onBackButtonClicked = null;

    protected LobbyMenu mainMenu;

    public virtual void Initialize(LobbyMenu inMainMenu)
    {
        this.mainMenu = inMainMenu;
    }
}
