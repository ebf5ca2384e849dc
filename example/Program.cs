// The host's part, and no more: a model holding a slab, the user's picks, PluginData filled as the host
// fills it, the plug-in created, DefineInput and Run; then the clamp component selected, ClampsModifyFeature
// activated and one clamp dragged as a user would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NortaRel;
using Tekla.BIM.DirectManipulation.Features;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Plugins;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // The model: one hollow-core slab, 6000 long, 1200 wide, 200 high.
        var slab = new Beam(new Point(0, 0, 0), new Point(6000, 0, 0)) { Name = "SLAB" };
        slab.Profile.ProfileString = "200*1200";
        slab.Insert();

        // The user picks the slab and two points on its top face.
        Picker.UserPicks.Enqueue(slab);
        Picker.UserPicks.Enqueue(new ArrayList { new Point(1500, 0, 100), new Point(4500, 0, 100) });

        // The dialog's fields are left empty; the host fills them with its empty values.
        PluginData data = PluginBase.CreateData<PluginData>(new Dictionary<string, object>());
        var plugin = new CSClampingtoolNetm118Plugin(data);
        List<PluginBase.InputDefinition> input = plugin.DefineInput();
        Console.WriteLine("Input: part " + ((Tekla.Structures.Identifier)input[0].GetInput()).ID + ", points "
            + string.Join(" ", ((ArrayList)input[1].GetInput()).Cast<Point>()));

        // The host runs the plug-in as a component: its input and the dialog's values; its children are what Run
        // inserts (nothing without a licence).
        Component component = Component.Run(plugin, input, new Dictionary<string, object>(), () => plugin.Run(input));
        Console.WriteLine("Surface treatments in the model after Run: " + Model.GetAllObjects().OfType<SurfaceTreatment>().Count());

        // The licence check opens its dialog on a thread of its own: the user reads it and cancels.
        for (int i = 0; i < 50 && Application.OpenForms.Count == 0; i++) System.Threading.Thread.Sleep(100);
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
        {
            Console.WriteLine("Window shown: " + form.Text + " | " + string.Join(" | ", form.Controls.Cast<Control>().Select(c => c.Text).Where(t => t != "")));
            form.Invoke(new MethodInvoker(form.Close));
        }

        // The user selects the component and runs "Modify Lifting Clamp": the feature shows the clamps.
        var activation = new FeatureActivationEventArgs(new object[] { component });
        new ClampsModifyFeature().Activate(activation);
        Manipulator manipulator = activation.Connection.ManipulatorManager.Manipulators.Single();
        List<IFaceHandle> faces = manipulator.HandleInteractor.Handles.OfType<IFaceHandle>().ToList();
        Console.WriteLine("Manipulators: " + activation.Connection.ManipulatorManager.Manipulators.Count + ", face handles: " + faces.Count
            + " (" + string.Join(", ", faces.Select(f => f.Face.Vertices.Count + " points at " + f.Location)) + "), measures: "
            + manipulator.ManipulatorManager.Manipulators.OfType<DimensionManipulator>().Count());

        // The user drags the first clamp 500 along the slab: the other moves the opposite way.
        faces[0].Drag(new Vector3(500, 0, 0));
        Console.WriteLine("Clamps after the drag: " + string.Join(", ", faces.Select(f => f.Location)));
        var stored = (Component)new Model().SelectModelObject(component.Identifier);
        Console.WriteLine("Component input: " + string.Join("; ", stored.GetComponentInput().Cast<InputItem>().Select(i => i.GetData())
            .Select(d => d is Part part ? "part " + part.Identifier.ID : string.Join(" ", ((ArrayList)d).Cast<Point>()))));
    }
}
