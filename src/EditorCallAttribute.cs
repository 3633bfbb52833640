using System;

/// <summary>
/// Marks a method meant to be called from the editor (inspector buttons, tools); it changes nothing
/// at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class EditorCallAttribute : Attribute
{
}
