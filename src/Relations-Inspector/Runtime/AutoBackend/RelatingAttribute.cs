/*
 * Memberless marker attribute that can be applied to fields and properties.
 */
using System;

namespace RelationsInspector.Backend.AutoBackend {
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class RelatingAttribute : Attribute {}
}
