using System;

namespace System.Runtime.CompilerServices;

/// <summary>
/// Lets this assembly's compiled code use the named assembly's non-public members.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute
{
}
