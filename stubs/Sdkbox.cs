// Plain stand-in for the Sdkbox in-app store: no purchase is ever paid here, so purchase()
// never raises onSuccess; only a test's own call invokes it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sdkbox {

public class Product {
    public string name;
}

public class ProductEvent {
    List<Action<Product>> listeners = new List<Action<Product>>();

    public void AddListener(Action<Product> listener) {
        listeners.Add(listener);
    }

    public void RemoveAllListeners() {
        listeners.Clear();
    }

    public void Invoke(Product product) {
        foreach (var l in listeners.ToArray()) {
            l(product);
        }
    }
}

public class Callbacks {
    public ProductEvent onSuccess = new ProductEvent();
}

public class IAP : MonoBehaviour {
    public Callbacks callbacks = new Callbacks();

    public void purchase(string name) {
        Console.WriteLine("[store] purchase " + name + ": not paid");
    }
}
}
