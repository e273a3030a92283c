/*
 * Property attribute that carries a method name, a button label, a useValue flag and reflection
 * binding flags. What they do depends on whatever code reads the attribute.
 */
using UnityEngine;
using System.Reflection;

public class ButtonAttribute : PropertyAttribute
{
    public string methodName;
    public string buttonName;
    public bool useValue;
    public BindingFlags flags;

    /// <summary>
    /// Every shorter constructor chains here. A missing button name defaults to the method name, a
    /// missing useValue defaults to false, and missing flags default to public instance members.
    /// </summary>
    public ButtonAttribute(string methodName, string buttonName, bool useValue, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public)
    {
        this.methodName = methodName;
        this.buttonName = buttonName;
        this.useValue = useValue;
        this.flags = flags;
    }

    public ButtonAttribute(string methodName, bool useValue, BindingFlags flags) : this(methodName, methodName, useValue, flags) { }
    public ButtonAttribute(string methodName, bool useValue) : this(methodName, methodName, useValue) { }


    public ButtonAttribute(string methodName, string buttonName, BindingFlags flags) : this(methodName, buttonName, false, flags) { }
    public ButtonAttribute(string methodName, string buttonName) : this(methodName, buttonName, false) { }

    public ButtonAttribute(string methodName, BindingFlags flags) : this(methodName, methodName, false, flags) { }
    public ButtonAttribute(string methodName) : this(methodName, false) { }
}
