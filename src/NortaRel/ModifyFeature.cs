using System.Collections.Generic;
using System.Linq;
using pelnovel;
using Tekla.BIM.DirectManipulation.Features;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.State;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
namespace NortaRel
{
/// <summary>
/// Direct manipulation feature based on Manipulator.
/// This is activated when a Lifting clamp is selected and "Modify Lifting Clamp" command is executed.
/// </summary>
    public class ClampsModifyFeature : DirectManipulationFeature
    {
        #region Overrides

        /// <summary>
        /// The same description drives activation and the selection filter below, so changing it
        /// changes both.
        /// </summary>
        readonly ObjectTypeDescription _objType =
            new ObjectTypeDescription(-100000, @"Lifting clamp");

        /// <summary>
        /// Get activation definitions of this feature.
        /// 
        /// By default, this feature is activated when a Lifting clamp is selected and "Modify Lifting Clamp" command is executed.
        /// </summary>
        /// <returns>Collection of definitions to activate this feature</returns>
        protected override ActivationDefinitionCollection<FeatureActivationDefinition> GetActivationDefinitions()
        {
            // Activate the feature when a lifting clamp is selected and the modify command is executed.
            return new ActivationDefinitionCollection<FeatureActivationDefinition>(new[]
            {
                FeatureActivationDefinition.RequireModifyCommand(_objType) // With modify command
            });
        }

        /// <summary>
        /// This method is called when a feature is activated.
        /// </summary>
        /// <param name="e">Activation event arguments</param>
        protected override void OnActivated(FeatureActivationEventArgs e)
        {
            CreateManipulators(e);
        }

        /// <summary>
        /// This method is called when certain selection event occur
        /// </summary>
        /// <param name="e">Activation event arguments</param>
        protected override void OnRefreshSuggested(FeatureActivationEventArgs e)
        {
            // Rebuilding on refresh keeps the manipulators in step with the current selection.
            CreateManipulators(e);
        }

        private void CreateManipulators(FeatureActivationEventArgs e)
        {
            // Both activation and refresh end up here, so the old manipulators are removed first.
            // Without this, each refresh would attach a second set on top of the previous one.
            e.Connection.ManipulatorManager.Clear();

            // Create the manipulator for each component.
            List<Component> selectedObjects = e.GetSelectedObjects<Component>(_objType).ToList();
            // An empty selection leaves the manager cleared with nothing attached.
            foreach (Component component in selectedObjects)
            {
                // One manipulator per selected component, each bound to its own component.
                var manipulator = new ClampsManipulator(component);
                e.Connection.ManipulatorManager.Attach(manipulator);
            }
        }
        #endregion
    }
}
