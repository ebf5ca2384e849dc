// Stand-in for Tekla Structures: components (input, attributes, children) and the host's part of running a
// plug-in as a component: the objects inserted while it runs are the component's children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Plugins;

namespace Tekla.Structures.Model
{
    public partial class InputItem
    {
        private readonly Identifier id;
        private readonly ArrayList points;
        internal InputItem(Identifier id) { this.id = id; }
        internal InputItem(ArrayList points) { this.points = points; }

        /// <summary>The input object re-read from the model, or the list of points.</summary>
        public object GetData() => id != null ? new Model().SelectModelObject(id) : (object)points;

        internal InputItem Transformed(Matrix m) => id != null ? this : new InputItem(new ArrayList(points.Cast<Point>().Select(m.Transform).ToList()));
    }

    public partial class ComponentInput : IEnumerable
    {
        internal List<InputItem> Items = new List<InputItem>();

        public bool AddInputObject(ModelObject o)
        {
            Items.Add(new InputItem(o.Identifier));
            return o.Identifier.IsValid();
        }

        public bool AddTwoInputPositions(Point point1, Point point2)
        {
            Items.Add(new InputItem(new ArrayList { new Point(point1), new Point(point2) }));
            return true;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
        internal ComponentInput Transformed(Matrix m) => new ComponentInput { Items = Items.Select(i => i.Transformed(m)).ToList() };
    }

    public partial class Component : ModelObject
    {
        /// <summary>The number of plug-in components.</summary>
        public const int PluginNumber = -100000;
        public string Name { get; set; } = "";
        public int Number { get; set; }
        private ComponentInput input = new ComponentInput();
        private Dictionary<string, object> attributes = new Dictionary<string, object>();
        private List<int> children = new List<int>();

        public ComponentInput GetComponentInput() => input;
        public bool SetComponentInput(ComponentInput componentInput) { input = componentInput; return true; }

        public bool GetAttribute(string name, ref double value) => GetAttribute<double>(name, ref value);

        private bool GetAttribute<T>(string name, ref T value)
        {
            if (!attributes.TryGetValue(name, out object o) || !(o is T)) return false;
            value = (T)o;
            return true;
        }

        internal override void TransformBy(Matrix m)
        {
            input = input.Transformed(m);
            attributes = new Dictionary<string, object>(attributes);
            children = new List<int>(children);
        }

        /// <summary>The children still in the model.</summary>
        internal override IEnumerable<int> ChildrenIds() => children.Where(ModelStore.Objects.ContainsKey);

        /// <summary>
        /// The host's part: runs a plug-in as a component. The component (named as the plug-in, plug-in number)
        /// is inserted with the input (objects, then point lists) and the dialog's <paramref name="attributes"/>;
        /// the objects inserted while <paramref name="run"/> works (the plug-in's Run) become its children.
        /// </summary>
        public static Component Run(PluginBase plugin, List<PluginBase.InputDefinition> pluginInput, IDictionary<string, object> attributes, Action run)
        {
            var component = new Component { Name = plugin.GetType().GetCustomAttribute<PluginAttribute>()?.Name ?? "", Number = PluginNumber };
            foreach (PluginBase.InputDefinition definition in pluginInput)
            {
                object o = definition.GetInput();
                if (o is Identifier id) component.input.Items.Add(new InputItem(id));
                else if (o is ArrayList list) component.input.AddTwoInputPositions((Point)list[0], (Point)list[1]);
            }
            if (attributes != null)
                foreach (KeyValuePair<string, object> a in attributes) component.attributes[a.Key] = a.Value;
            component.Insert();

            Action<ModelObject> previous = ModelStore.Inserted;
            ModelStore.Inserted = o => { previous?.Invoke(o); component.children.Add(o.Identifier.ID); };
            try { run(); }
            finally { ModelStore.Inserted = previous; }
            component.Modify();
            return component;
        }
    }
}
