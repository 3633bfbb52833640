// Stand-in for Unity's attributes SerializeField, Header, Tooltip, Range, Space, HideInInspector, RequireComponent, AddComponentMenu, ExecuteInEditMode, ContextMenu and FormerlySerializedAs: markers only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// Drops its text, as the Tooltip, Range and Space constructors below drop theirs; Unity keeps
    /// these in public fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideInInspector : Attribute { }

    /// <summary>
    /// Takes one type only; Unity's RequireComponent also has constructors for two and three types.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
