// Stand-in for Tekla Structures: the plug-in framework and the user's picks. The host (example or test)
// supplies the picks and fills PluginData; the stand-in only hands them on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public string Name { get; }
        public PluginAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginUserInterfaceAttribute : Attribute
    {
        public string Description { get; }
        public PluginUserInterfaceAttribute(string description) { Description = description; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InputObjectDependencyAttribute : Attribute
    {
        public PluginBase.InputObjectDependency Type { get; }
        public InputObjectDependencyAttribute(PluginBase.InputObjectDependency type) { Type = type; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class StructuresFieldAttribute : Attribute
    {
        public string AttributeName { get; }
        public StructuresFieldAttribute(string attributeName) { AttributeName = attributeName; }
    }

    public abstract partial class PluginBase
    {
        public enum InputObjectDependency { NOT_DEPENDENT = 0 }

        public abstract List<InputDefinition> DefineInput();
        public abstract bool Run(List<InputDefinition> input);

        /// <summary>True for Tekla's empty values: int.MinValue, double int.MinValue, "".</summary>
        public bool IsDefaultValue(int value) => value == int.MinValue;
        public bool IsDefaultValue(double value) => value == int.MinValue;
        public bool IsDefaultValue(string value) => value == "";

        public partial class InputDefinition
        {
            private readonly object input;
            public InputDefinition(Identifier id) { input = id; }
            public InputDefinition(ArrayList points) { input = points; }
            public object GetInput() => input;
        }

        /// <summary>
        /// The host's part: fills a plug-in's data as the host does. Fields named in <paramref name="values"/> get
        /// those values; every other [StructuresField] gets Tekla's empty value.
        /// </summary>
        public static T CreateData<T>(IDictionary<string, object> values) where T : new()
        {
            T data = new T();
            foreach (FieldInfo f in typeof(T).GetFields())
            {
                var a = f.GetCustomAttribute<StructuresFieldAttribute>();
                if (a == null) continue;
                if (values != null && values.TryGetValue(a.AttributeName, out object v)) f.SetValue(data, Convert.ChangeType(v, f.FieldType));
                else f.SetValue(data, f.FieldType == typeof(string) ? (object)"" : f.FieldType == typeof(int) ? (object)int.MinValue : (double)int.MinValue);
            }
            return data;
        }
    }
}

namespace Tekla.Structures.Model.UI
{
    using Tekla.Structures.Model;

    public partial class Picker
    {
        public enum PickObjectEnum { PICK_ONE_PART }
        public enum PickPointEnum { PICK_TWO_POINTS }

        /// <summary>What the user picks next (the host supplies it): model objects, points or lists of points.</summary>
        public static readonly Queue<object> UserPicks = new Queue<object>();

        public ModelObject PickObject(PickObjectEnum type) => UserPicks.Count > 0 ? (ModelObject)UserPicks.Dequeue() : throw new ApplicationException("User interrupt");
        public ArrayList PickPoints(PickPointEnum type) => UserPicks.Count > 0 ? new ArrayList((ICollection)UserPicks.Dequeue()) : throw new ApplicationException("User interrupt");
    }
}
