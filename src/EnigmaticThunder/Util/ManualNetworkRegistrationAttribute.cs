/*
 * Declares an empty marker attribute that can be applied only to methods.
 */
using System;

namespace EnigmaticThunder.Util;

[AttributeUsage(AttributeTargets.Method)]
public class ManualNetworkRegistrationAttribute : Attribute
{
}
