/*
 * Declares an empty, method-only marker attribute in the R2API.Utils namespace.
 */
using System;

namespace R2API.Utils;

[AttributeUsage(AttributeTargets.Method)]
public class ManualNetworkRegistrationAttribute : Attribute
{
}
