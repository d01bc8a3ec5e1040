/*
 * Holds a scope name, and Open and Close have empty bodies.
 */
using UnityEngine;

public class ProfilerScope {
    public string name; // scope name

    public void Open() {

    }
    
    public void Close() {
    
    }
}
