using UnityEngine;

/// <summary>
/// Shows a serialized field as read-only in the editor; nothing else.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
