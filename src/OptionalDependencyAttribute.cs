using System;
using System.Diagnostics;

/// <summary>
/// Names a class whose presence defines a compilation symbol; it has no effect at run time.
/// </summary>
[Conditional("UNITY_CCU")]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
class OptionalDependencyAttribute : Attribute
{
    public string dependentClass;
    public string define;

    public OptionalDependencyAttribute(string dependentClass, string define)
    {
        this.dependentClass = dependentClass;
        this.define = define;
    }
}
