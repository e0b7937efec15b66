// Small replacement for the NotificationCenter script: a posted name calls the observers' method of that name.
using System.Collections.Generic;
using UnityEngine;

public class NotificationCenter {
    public static NotificationCenter DefaultCenter = new NotificationCenter();
    List<KeyValuePair<Component, string>> observers = new List<KeyValuePair<Component, string>>();

    public void AddObserver(Component observer, string name) {
        observers.Add(new KeyValuePair<Component, string>(observer, name));
    }

    public void PostNotification(Component sender, string name) {
        foreach (var o in observers.ToArray()) {
            if (o.Value == name && !o.Key.gameObject.destroyed) {
                Engine.send(o.Key, name);
            }
        }
    }
}
