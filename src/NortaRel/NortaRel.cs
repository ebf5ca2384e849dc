/*
 * Holds the settings of a Tekla Structures plugin dialog and runs the WPF window that edits them.
 * The view model stores each value in a private field. Its public property raises PropertyChanged
 * under the property's own name, so bound controls refresh. The StructuresDialog attributes link
 * each property to a named plugin attribute with a Tekla datatype. The window receives the view
 * model, writes a protected version string into it, and passes its OK, Apply, Modify, Get, on/off
 * and Cancel buttons to PluginWindowBase. Its own handlers refill the treatment subtype list when
 * the type changes and keep the treatment material in step with the catalog control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Drawing;
using Tekla.Structures.Plugins;
using Tekla.Structures;
using Tekla.Structures.Datatype;
using Tekla.Structures.Dialog;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Dialog.UIControls;
using pelnovel;

namespace NortaRel
{
    //INotifyPropertyChanged enables dynamic data binding in .NET
    public class CSClampingtoolNetm118ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This stays null until something subscribes, which is why OnPropertyChanged checks it
        /// before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private Distance clampDistance1; //private variable

        /// <summary>
        /// The first argument is the attribute name and the second is its datatype. Distance
        /// properties use Distance and the int properties use Integer, so the name and type must
        /// match what the dialog expects for that attribute.
        /// </summary>
        [StructuresDialog("ClampDistance1", typeof(Distance))]
        public Distance ClampDistance1 //public property
        {
            get { return clampDistance1; }
            set
            {
                clampDistance1 = value;
                // The string must equal the property name exactly, or bindings listening for
                // "ClampDistance1" never see the change. The same rule holds for every setter
                // below.
                this.OnPropertyChanged("ClampDistance1");
            }
        }

        private Distance clampDistance2;

        [StructuresDialog("ClampDistance2", typeof(Distance))]
        public Distance ClampDistance2
        {
            get { return clampDistance2; }
            set
            {
                clampDistance2 = value;
                this.OnPropertyChanged("ClampDistance2");
            }
        }

        private Distance clampDistance3;

        [StructuresDialog("ClampDistance3", typeof(Distance))]
        public Distance ClampDistance3
        {
            get { return clampDistance3; }
            set
            {
                clampDistance3 = value;
                this.OnPropertyChanged("ClampDistance3");
            }
        }

        private Distance clampDistance4;

        [StructuresDialog("ClampDistance4", typeof(Distance))]
        public Distance ClampDistance4
        {
            get { return clampDistance4; }
            set
            {
                clampDistance4 = value;
                this.OnPropertyChanged("ClampDistance4");
            }
        }

        private Distance clampDistance5;

        [StructuresDialog("ClampDistance5", typeof(Distance))]
        public Distance ClampDistance5
        {
            get { return clampDistance5; }
            set
            {
                clampDistance5 = value;
                this.OnPropertyChanged("ClampDistance5");
            }
        }

        private Distance clampDistance6;

        [StructuresDialog("ClampDistance6", typeof(Distance))]
        public Distance ClampDistance6
        {
            get { return clampDistance6; }
            set
            {
                clampDistance6 = value;
                this.OnPropertyChanged("ClampDistance6");
            }
        }

        private Distance clampingLength;

        [StructuresDialog("ClampingLength", typeof(Distance))]
        public Distance ClampingLength
        {
            get { return clampingLength; }
            set
            {
                clampingLength = value;
                this.OnPropertyChanged("ClampingLength");
            }
        }

        private Distance clampingWidth;

        [StructuresDialog("ClampingWidth", typeof(Distance))]
        public Distance ClampingWidth
        {
            get { return clampingWidth; }
            set
            {
                clampingWidth = value;
                this.OnPropertyChanged("ClampingWidth");
            }
        }

        private Distance clampingMidLength;

        [StructuresDialog("ClampingMidLength", typeof(Distance))]
        public Distance ClampingMidLength
        {
            get { return clampingMidLength; }
            set
            {
                clampingMidLength = value;
                this.OnPropertyChanged("ClampingMidLength");
            }
        }

        private int clampsPosition;

        /// <summary>
        /// This is a plain int exposed as an Integer attribute, unlike the Distance-typed
        /// measurements above it.
        /// </summary>
        [StructuresDialog("ClampsPosition", typeof(Integer))]
        public int ClampsPosition
        {
            get { return clampsPosition; }
            set
            {
                clampsPosition = value;
                this.OnPropertyChanged("ClampsPosition");
            }
        }

        private Distance clampMinDisCut;

        [StructuresDialog("ClampMinDisCut", typeof(Distance))]
        public Distance ClampMinDisCut
        {
            get { return clampMinDisCut; }
            set
            {
                clampMinDisCut = value;
                this.OnPropertyChanged("ClampMinDisCut");
            }
        }

        private int fixDistance;

        /// <summary>
        /// This is another int value mapped to an Integer attribute.
        /// </summary>
        [StructuresDialog("FixDistance", typeof(Integer))]
        public int FixDistance
        {
            get { return fixDistance; }
            set
            {
                fixDistance = value;
                this.OnPropertyChanged("FixDistance");
            }
        }

        /// <summary>
        /// Starting at string.Empty means the getter returns an empty string rather than null until
        /// a value is assigned.
        /// </summary>
        private string treatmentName = string.Empty;

        [StructuresDialog("TreatmentName", typeof(Tekla.Structures.Datatype.String))]
        public string TreatmentName
        {
            get { return treatmentName; }
            set
            {
                treatmentName = value;
                this.OnPropertyChanged("TreatmentName");
            }
        }

        private int treatmentType;

        [StructuresDialog("TreatmentType", typeof(Integer))]
        public int TreatmentType
        {
            get { return treatmentType; }
            set
            {
                treatmentType = value;
                this.OnPropertyChanged("TreatmentType");
            }
        }

        private int treatmentSubtype;

        [StructuresDialog("TreatmentSubtype", typeof(Integer))]
        public int TreatmentSubtype
        {
            get { return treatmentSubtype; }
            set
            {
                treatmentSubtype = value;
                this.OnPropertyChanged("TreatmentSubtype");
            }
        }

        /// <summary>
        /// This also starts at string.Empty. materialCatalog_SelectClicked hands this value to the
        /// catalog control before a selection is made.
        /// </summary>
        private string treatmentMaterial = string.Empty;

        [StructuresDialog("TreatmentMaterial", typeof(Tekla.Structures.Datatype.String))]
        public string TreatmentMaterial
        {
            get { return treatmentMaterial; }
            set
            {
                treatmentMaterial = value;
                this.OnPropertyChanged("TreatmentMaterial");
            }
        }

        private int treatmentColor;

        [StructuresDialog("TreatmentColor", typeof(Integer))]
        public int TreatmentColor
        {
            get { return treatmentColor; }
            set
            {
                treatmentColor = value;
                this.OnPropertyChanged("TreatmentColor");
            }
        }

        private Distance sideHoleDepth;

        [StructuresDialog("SideHoleDepth", typeof(Distance))]
        public Distance SideHoleDepth
        {
            get { return sideHoleDepth; }
            set
            {
                sideHoleDepth = value;
                this.OnPropertyChanged("SideHoleDepth");
            }
        }

        private Distance sideHoleWidth;

        [StructuresDialog("SideHoleWidth", typeof(Distance))]
        public Distance SideHoleWidth
        {
            get { return sideHoleWidth; }
            set
            {
                sideHoleWidth = value;
                this.OnPropertyChanged("SideHoleWidth");
            }
        }

        private Distance sideHoleLength;

        [StructuresDialog("SideHoleLength", typeof(Distance))]
        public Distance SideHoleLength
        {
            get { return sideHoleLength; }
            set
            {
                sideHoleLength = value;
                this.OnPropertyChanged("SideHoleLength");
            }
        }

        private Distance sideHoleDistance;

        [StructuresDialog("SideHoleDistance", typeof(Distance))]
        public Distance SideHoleDistance
        {
            get { return sideHoleDistance; }
            set
            {
                sideHoleDistance = value;
                this.OnPropertyChanged("SideHoleDistance");
            }
        }

        private int sideHoleCreate;

        /// <summary>
        /// This int is exposed as an Integer attribute, like the other integer settings.
        /// </summary>
        [StructuresDialog("SideHoleCreate", typeof(Integer))]
        public int SideHoleCreate
        {
            get { return sideHoleCreate; }
            set
            {
                sideHoleCreate = value;
                this.OnPropertyChanged("SideHoleCreate");
            }
        }

        /// <summary>
        /// Unlike the other values, this property has no StructuresDialog attribute, so it is not
        /// one of the named dialog attributes. The window constructor fills it.
        /// </summary>
        private string protectedString = string.Empty;

        public string ProtectedString
        {
            get { return protectedString; }
            set
            {
                protectedString = value;
                this.OnPropertyChanged("ProtectedString");
            }
        }

        /// <summary>
        /// Every setter funnels its change notification through here, passing its own property
        /// name.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null reference on the invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Interaction logic for CSClampingtoolNetm118.xaml
    /// </summary>
    public partial class CSClampingtoolNetm118 : PluginWindowBase
    {
        /// <summary>
        /// This is a public field rather than a property. It refers to the same view model instance
        /// the caller passed in.
        /// </summary>
        public CSClampingtoolNetm118ViewModel DataModel;

        public CSClampingtoolNetm118(CSClampingtoolNetm118ViewModel dataModel)
        {
            // The localization is assigned before InitializeComponent, so it is already in place
            // when the XAML content is built.
            Loc.Localization = new CSLocalization("NortaRel");

            InitializeComponent();

            // DataModel is assigned only after InitializeComponent. Any handler fired during
            // component initialization would still see it as null.
            DataModel = dataModel;

            // The created objects are not stored; only their construction against this window is
            // used here.
            new UIHelp(this, "NortaRel_Ver2_8");
            new UIPosition(this);
            
            // This goes through the property setter rather than the field, so PropertyChanged
            // fires and bound controls show the value.
            DataModel.ProtectedString = pelnovel.Constants.GetProtectedVersion();
        }

        /// <summary>
        /// The Apply, Get, Modify, ToggleSelection and Close calls in these handlers come from
        /// PluginWindowBase. This window adds no logic around them.
        /// </summary>
        private void ApplyEventHandler(object sender, EventArgs e)
        {
            // Set your model based on the values in DataModel.
            Apply();
        }

        private void CancelButtonEventhandler(object sender, EventArgs e)
        {
            // Close the dialog.
            Close();
        }

        private void GetButtonEventHandler(object sender, EventArgs e)
        {
            // Update the data in DataModel from the selected model object.
            Get();
        }

        private void ModifyEventHandler(object sender, EventArgs e)
        {
            // Update the selected model with the values in DataModel.
            Modify();
        }

        /// <summary>
        /// Apply runs before Close, so the current DataModel values are applied before the window
        /// is gone.
        /// </summary>
        private void OkButtonEventHandler(object sender, EventArgs e)
        {
            // Set your model based on the values in DataModel.
            Apply();
            // Close the dialog.
            Close();
        }

        private void OnOffButton_Clicked(object sender, EventArgs e)
        {
            // Toggle between Get mode and Off mode.
            ToggleSelection();
        }

        /// <summary>
        /// This handler rebuilds the subtype list whenever the treatment type changes.
        /// </summary>
        private void cbTreatmentType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing first stops subtypes of the previous type from piling up. It also drops any
            // subtype that was selected before.
            cbTreatmentSubtype.Items.Clear();
            // The combo index is offset by one to get the enum value. For example, index 0 gives
            // enum value 1 and index 2 gives enum value 3. With no selection, SelectedIndex is -1,
            // which gives enum value 0.
            SurfaceTreatment.SurfaceTypeEnum type = (SurfaceTreatment.SurfaceTypeEnum)(cbTreatmentType.SelectedIndex + 1);
            List<string> listSubTypes = Tools.GetTreatmentSubTypes(type);

            // Subtypes are added in the order the list returns them, so their combo indices follow
            // that order.
            foreach (string subType in listSubTypes)
            {
                cbTreatmentSubtype.Items.Add(subType);
            }
        }

        /// <summary>
        /// The catalog control is primed with the model's current material before the user picks
        /// one.
        /// </summary>
        private void materialCatalog_SelectClicked(object sender, System.EventArgs e)
        {
            materialCatalog.SelectedMaterial = DataModel.TreatmentMaterial;
        }

        /// <summary>
        /// After a pick, the selected material is copied into the model and also written straight
        /// into the text box.
        /// </summary>
        private void materialCatalog_SelectionDone(object sender, EventArgs e)
        {
            DataModel.TreatmentMaterial = materialCatalog.SelectedMaterial;
            txtTreatmentMaterial.Text = materialCatalog.SelectedMaterial;
        }
    }
}
