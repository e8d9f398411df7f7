// Stand-in for Unity: the attributes and enums that the scripts name.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;

        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these eight keys exist; Unity's KeyCode has far more, with Escape at 27.
        /// </summary>
        None, Escape, F, R, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public enum PrimitiveType
    {
        Sphere, Capsule, Cylinder, Cube, Plane, Quad
    }
}
