/*
 * Holds the dialog values that Tekla binds to each field through the StructuresField attribute
 * names and passes to the plugin constructor. The attribute name is the key the dialog must use,
 * and for ClampMinimumDistanceCut and FixDistance it differs from the field name.
 */
using Tekla.Structures.Plugins;

namespace NortaRel
{
    public class PluginData
    {
        #region  Fields
        [StructuresField("ClampDistance1")]
        public double ClampDistance1;
        [StructuresField("ClampDistance2")]
        public double ClampDistance2;
        [StructuresField("ClampDistance3")]
        public double ClampDistance3;
        [StructuresField("ClampDistance4")]
        public double ClampDistance4;
        [StructuresField("ClampDistance5")]
        public double ClampDistance5;
        [StructuresField("ClampDistance6")]
        public double ClampDistance6;
        [StructuresField("ClampingLength")]
        public double ClampingLength = 0;
        [StructuresField("ClampingWidth")]
        public double ClampingWidth = 0;
        [StructuresField("ClampingMidLength")]
        public double ClampingMidLength = 0;
        /// <summary>
        /// CreateClampingTool checks settings.ClampsPosition for 0, for 1, or for any other value.
        /// </summary>
        [StructuresField("ClampsPosition")]
        public int ClampsPosition = 0;
        /// <summary>
        /// Stored under the key ClampMinDisCut; PListOfBooleansOnXZPlane uses the matching setting
        /// as the offset added around each cut outline.
        /// </summary>
        [StructuresField("ClampMinDisCut")]
        public double ClampMinimumDistanceCut;
        [StructuresField("FixDistance")]
        public int FixDistance;
        [StructuresField("TreatmentName")]
        public string TreatmentName = null;
        [StructuresField("TreatmentType")]
        public int TreatmentType;
        [StructuresField("TreatmentSubtype")]
        public int TreatmentSubtype;
        [StructuresField("TreatmentMaterial")]
        public string TreatmentMaterial = null;
        [StructuresField("TreatmentColor")]
        public int TreatmentColor = 0;
        [StructuresField("SideHoleDepth")]
        public double SideHoleDepth = 0;
        [StructuresField("SideHoleWidth")]
        public double SideHoleWidth = 0;
        [StructuresField("SideHoleLength")]
        public double SideHoleLength = 0;
        [StructuresField("SideHoleDistance")]
        public double SideHoleDistance = 0;
        /// <summary>
        /// Stored as an int, while the plugin checks settings.SideHoleCreate as a bool before
        /// adding the side cuts.
        /// </summary>
        [StructuresField("SideHoleCreate")]
        public int SideHoleCreate;
        #endregion
    }
}
