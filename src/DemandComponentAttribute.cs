using System;

/// <summary>
/// Marks a serialized reference the component cannot work without; it must be set in the scene.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DemandComponentAttribute : Attribute
{
}
