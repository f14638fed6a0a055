using UnityEngine;

/// <summary>
/// Marks a serialized field that the inspector shows but does not let anyone edit. It changes
/// nothing at run time.
/// </summary>
public class ReadOnlyFieldAttribute : PropertyAttribute
{
}
