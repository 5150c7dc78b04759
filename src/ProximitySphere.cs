/*
 * Forwards this object's trigger-enter events to every registered callback, letting another
 * component react to colliders entering the trigger.
 */
using System;
using UnityEngine;

public class ProximitySphere : MonoBehaviour
{
    private Action<Collider> _OnTriggerEnterEvent;

	void OnTriggerEnter(Collider other)
	{
		_OnTriggerEnterEvent?.Invoke(other);
	}
    
    public void RegisterOnTriggerEnter(Action<Collider> inOnEvent)
    {
        _OnTriggerEnterEvent += inOnEvent;
    }

    public void UnregisterOnTriggerEnter(Action<Collider> inOnEvent)
    {
        _OnTriggerEnterEvent -= inOnEvent;
    }
}
