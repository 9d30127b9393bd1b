/*
 * Memberless marker attribute that can be applied only to classes.
 */
using System;

namespace RelationsInspector.Backend.AutoBackend {

    [AttributeUsage(AttributeTargets.Class)]
    public class AutoBackendAttribute : Attribute {}

}
