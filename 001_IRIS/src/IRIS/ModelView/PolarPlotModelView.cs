/*
 * View model for a vector diagram of ten quantities, drawn as Vector annotations on an OxyPlot
 * model with angle and magnitude axes. BuildVector takes lengths and angles from polarModel,
 * creates the annotations on its first call, and applies the visibility from ContextMenuItems. It
 * then finds the longest visible vectors and sets each vector's drawn length and angle, either as
 * they are or rotated so that the chosen basis vector lies at angle 0. Tn picks which vectors
 * start checked and which basis names the combo box offers. The chosen basis position is stored in
 * the registry.
 */
using System;
using System.Collections.Generic;


using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using OxyPlot.Annotations;

using IRIS.Model;
using IRIS.Controls;

namespace IRIS.ModelView
{

    /// <summary>
    /// One context-menu entry per vector: name, checked flag and color, each raising a change
    /// notification when set.
    /// </summary>
    public class ListVectors : Notifier
    {

        private string nameVector;
        public string NameVector
        {
            get { return nameVector; }
            set
            {
                nameVector = value;
                NotifyPropertyChanged("NameVector");
            }
        }
        private bool isCheckedBool;

        public bool IsChecked
        {
            get { return isCheckedBool; }
            set
            {
                isCheckedBool = value;
                NotifyPropertyChanged("IsChecked");
            }
        }


        private OxyColor colorVector;

        public OxyColor ColorVector
        {
            get { return colorVector; }
            set
            {
                colorVector = value;
                NotifyPropertyChanged("ColorVector");
            }
        }
    }

    public class PolarPlotModelView : Notifier
    {
        /// <summary>
        /// Size of vectors, dataLength and dataAngle. The loops over 0..9 also index nameVectors
        /// and colorVectors by the same number.
        /// </summary>
        private const int VECTOR_COUNT = 10;
        private const string VectorDiagramSelectedBasisKey = "VectorDiagramSelectedBasisIdx";
        private ObservableCollection<ListVectors> contextMenuItems;

        public double MajorStep { get; set; }
        public double MaxAngle { get; set; }
        public double MinAngle { get; set; }
        public double MinorStep { get; set; }
        public double PI { get; set; }

        public bool isRevActual = false;

        /// <summary>
        /// Public auto property behind Model; assigning it directly skips the "Model" notification.
        /// </summary>
        public OxyPlot.PlotModel model { get; set; }

        public OxyPlot.PlotModel Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
                NotifyPropertyChangedNew("Model");
            }
        }


        public ObservableCollection<ListVectors> ContextMenuItems
        {
            get
            {
                return contextMenuItems;
            }
            set
            {
                contextMenuItems = value;
                NotifyPropertyChanged("ContextMenuItems");
            }
        }

        public bool IsRevActual
        {
            get
            {
                return isRevActual;
            }
            set
            {
                isRevActual = value;
                NotifyPropertyChanged("IsRevActual");
            }
        }

        private ObservableCollection<string> basisComboItems;

        public ObservableCollection<string> BasisComboItems
        {
            get
            {
                return basisComboItems;
            }
            set
            {
                basisComboItems = value;
                NotifyPropertyChanged("BasisComboItems");
            }
        }

        public ContextMenu contextMenu;

        /// <summary>
        /// Entries stay null until InitVectors fills them; UpdateVectorsVisible tests Vectors[0] to
        /// see whether that has happened.
        /// </summary>
        public Vector[] vectors = new Vector[VECTOR_COUNT];


        public Vector[] Vectors
        {
            get
            {
                return vectors;
            }
            set
            {
                vectors = value;
                NotifyPropertyChanged("Vectors");
            }
        }

        public ContextMenu ContextMenu
        {
            get
            {
                return contextMenu;
            }
            set
            {
                contextMenu = value;
                NotifyPropertyChanged("ContextMenu");
            }
        }

        public bool allChecked = false;

        /// <summary>
        /// The setter pushes the value to every vector and every menu item through
        /// UpdateVectorsVisible before notifying.
        /// </summary>
        public bool AllChecked
        {
            get
            {
                return allChecked;
            }
            set
            {
                allChecked = value;
                UpdateVectorsVisible();
                NotifyPropertyChanged("AllChecked");
            }
        }

        public bool absolute = false;
        /// <summary>
        /// When true, every vector is drawn with length 1, so only its angle is shown.
        /// </summary>
        public bool onlyDirection = false;
        // направление от начала системы координат
        public bool Absolute
        {
            get
            {
                return absolute;
            }
            set
            {
                absolute = value;
                NotifyPropertyChanged("Absolute");
            }
        }
        public bool OnlyDirection
        {
            get
            {
                return onlyDirection;
            }
            set
            {
                onlyDirection = value;
                NotifyPropertyChanged("OnlyDirection");
            }
        }

        public Vector basisnVector = new Vector();

        /// <summary>
        /// BuildVector replaces both array references with polarModel's arrays, so after the first
        /// build these fields and polarModel refer to the same arrays.
        /// </summary>
        public float[] dataLength = new float[VECTOR_COUNT];
        public float[] dataAngle = new float[VECTOR_COUNT];
        public double angleBasis { get; set; }

        /// <summary>
        /// Line from the origin to the drawn length of the longest visible vector. It is invisible
        /// but is series data, so the automatic magnitude axis range follows that vector, which
        /// annotations alone would not do.
        /// </summary>
        private LineSeries invisibleLine = new LineSeries();

        private int selectedBasisIndex_ = 0;

        public int SelectedBasisIndex
        {
            get
            {
                return selectedBasisIndex_;
            }
            set
            {
                // A value of -1 (no selection) is ignored while the stored index is still inside
                // BasisComboItems, so clearing the selection keeps the previous basis.
                // BasisComboItems must already exist here.
                if (value == -1 && selectedBasisIndex_ < BasisComboItems.Count)
                return;
                if (selectedBasisIndex_ != value)
                {
                    selectedBasisIndex_ = value;
                    NotifyPropertyChangedNew("SelectedBasisIndex");
                    // IndexBasis is derived from this index, so its binding is told to refresh
                    // too.
                    NotifyPropertyChanged("IndexBasis");

                    // ---- Сохраняем в реестр при изменении
                    GlobalSettings.SetRegistryValue(VectorDiagramSelectedBasisKey, selectedBasisIndex_);
                }
            }
        }

        public int IndexBasis
        {
            get
            {
                // Turns a combo position into a vector index by name. For example, with Tn 0 the
                // list is nameVectorsTn1, and position 3, "Uab", gives 6. A null list or an
                // out-of-range position gives 0, the same as Ia.
                if (BasisComboItems != null && selectedBasisIndex_ < BasisComboItems.Count)
                    return NameToIndex(BasisComboItems[selectedBasisIndex_]);
                return 0;
            }
        }

        /// <summary>
        /// Order sets the vector index 0..9, matching colorVectors, the menu items and NameToIndex.
        /// </summary>
        public string[] nameVectors = new string[]
        {
            "Ia", "Ib", "Ic", "Ua", "Ub", "Uc", "Uab", "Ubc", "Uca", "3U0"
        };

        /// <summary>
        /// Basis choices offered when Tn is 1.
        /// </summary>
        public string[] nameVectorsTn0 = new string[]
        {
            "Ia", "Ib", "Ic", "Ua", "Ub", "Uc", "3U0"
        };

        /// <summary>
        /// Basis choices offered when Tn is 0.
        /// </summary>
        public string[] nameVectorsTn1 = new string[]
        {
            "Ia", "Ib", "Ic", "Uab", "Ubc", "Uca", "3U0"
        };

        /// <summary>
        /// One color per vector index, in nameVectors order.
        /// </summary>
        OxyColor[] colorVectors = new OxyColor[]
        {
            OxyColor.FromRgb(247,243,2),
            OxyColor.FromRgb(124,252,0),
            OxyColor.FromRgb(255,0,  0),
            OxyColor.FromRgb(242,231,  27),
            OxyColor.FromRgb( 124,252,0),
            OxyColor.FromRgb(255,  0,  0),
            OxyColor.FromRgb( 188,191,  29),
            OxyColor.FromRgb(84,153,18),
            OxyColor.FromRgb(191,  20, 17),
            OxyColors.DarkOrange
        };

        public PolarPlotModelView()
        {
            contextMenuItems = new ObservableCollection<ListVectors>();
            MaxAngle = System.Math.PI;
            MinAngle = -System.Math.PI;
            MajorStep = System.Math.PI;
            MinorStep = System.Math.PI / 4;
            PI = System.Math.PI;

            // The model must exist first: invisibleLine is added to it below, and InitVectors adds
            // annotations through the model field. CreateModel reads the angle settings assigned
            // just above.
            this.Model = CreateModel();

            invisibleLine.Color = OxyColors.Undefined;
            invisibleLine.Points.AddRange(new List<DataPoint>
            {
                new DataPoint(0, 0),
                new DataPoint( 1,0)
            });

            this.Model.Series.Add(invisibleLine);

            // Both lists must be built before the stored index is applied, because the
            // SelectedBasisIndex setter reads BasisComboItems.Count and BuildVector reads
            // ContextMenuItems.
            UpdateListBasisVector();
            UpdateContextMenuItems();
            object o = GlobalSettings.GetRegistryValue(VectorDiagramSelectedBasisKey);
            // Only an int value from the registry is applied; otherwise the basis stays at
            // position 0.
            if (o != null && o is int)
                SelectedBasisIndex = ((int)o);
            BuildVector();
        }

        /// <summary>
        /// Rebuilds the menu list from nameVectors, which discards the user's checks. With Tn 1,
        /// indices 0-5 (currents and phase voltages) are checked. With Tn 0, indices 0-2 and 6-9
        /// (currents, line voltages, 3U0) are checked. Any other Tn leaves the collection empty.
        /// </summary>
        public void UpdateContextMenuItems()
        {
            var myCollection = new ObservableCollection<ListVectors>();
            int i = 0;
            foreach (var s in nameVectors)
            {
                if (Tn == 1)
                {
                    if (i < 6)
                        myCollection.Add(new ListVectors
                        {
                            NameVector = s,
                            IsChecked = true,
                            ColorVector = colorVectors[i]
                        });
                    else
                        myCollection.Add(new ListVectors
                        {
                            NameVector = s,
                            IsChecked = false,
                            ColorVector = colorVectors[i]
                        });
                }
                else if (Tn == 0)
                {
                    if (i < 3 || i > 5)
                        myCollection.Add(new ListVectors
                        {
                            NameVector = s,
                            IsChecked = true,
                            ColorVector = colorVectors[i]
                        });
                    else
                        myCollection.Add(new ListVectors
                        {
                            NameVector = s,
                            IsChecked = false,
                            ColorVector = colorVectors[i]
                        });
                }
                ++i;
            }
            ContextMenuItems = myCollection;
        }

        /// <summary>
        /// Starts at -1 so the first UpdateListBasisVector call always builds the list.
        /// </summary>
        private int prevTn = -1;

        public void UpdateListBasisVector()
        {
            // The list is rebuilt only when Tn has changed, so BuildVector can call this on every
            // redraw without replacing the combo items. Any other Tn value than 0 or 1 gives an
            // empty list.
            if (prevTn == Tn)
                return;
            prevTn = Tn;
            var myCollection = new ObservableCollection<string>();
            if (Tn == 1)
            {
                foreach (var s in nameVectorsTn0)
                {
                    myCollection.Add(s);
                }
            }
            else if (Tn == 0)
            {
                foreach (var s in nameVectorsTn1)
                {
                    myCollection.Add(s);
                }
            }
            BasisComboItems = myCollection;
        }

        public ObservableCollection<string> items;

        public ObservableCollection<string> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                NotifyPropertyChanged("Items");
            }
        }

        public ObservableCollection<string> vectorsName;

        public ObservableCollection<string> VectorsName
        {
            get
            {
                return vectorsName;
            }
            set
            {
                vectorsName = value;
                NotifyPropertyChanged("VectorsName");
            }
        }


        public List<bool> isVectorSelectedList;

        public List<bool> IsVectorSelectedList
        {
            get
            {
                return isVectorSelectedList;
            }
            set
            {
                isVectorSelectedList = value;
                NotifyPropertyChanged("IsVectorSelectedList");
            }
        }

        /// <summary>
        /// The angle axis runs from -π to π, with major step π and minor step π/4, labelled as
        /// fractions of pi, and zoom and pan are off. Of the two magnitude axes, the first is
        /// hidden and the second draws the axis line and gridlines. MinAngle, MaxAngle, MajorStep,
        /// MinorStep and PI must be set before this is called.
        /// </summary>
        public OxyPlot.PlotModel CreateModel()
        {
            var model = new OxyPlot.PlotModel();

            model.PlotType = PlotType.Cartesian;
            model.LegendBorder = OxyColors.Undefined;
            model.PlotMargins = new OxyThickness(0);
            model.PlotAreaBorderThickness = new OxyThickness(0);

            model.Axes.Add(new AngleAxis()
            {
                ClipTitle = false,
                Minimum = MinAngle,
                Maximum = MaxAngle,
                MajorStep = MajorStep,
                MinorStep = MinorStep,
                FormatAsFractions = true,
                FractionUnit = 0,
                FractionUnitSymbol = "pi",
                Title = null,
                TitleClippingLength = 0,
                MaximumRange = PI * 4,
                MinimumRange = 5,
                MajorGridlineStyle = LineStyle.Solid,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxisTickToLabelDistance = 0,
                MajorGridlineColor = OxyColors.Gray,
                MinorGridlineColor = OxyColors.Gray,
                MajorGridlineThickness = 0.6,
                MinorGridlineThickness = 0.6,
                FontSize = 0.1,
                TextColor = OxyColors.Black,
                Unit = " ",
                Angle = 0,
                IsAxisVisible = true
            });

            model.Axes.Add(new MagnitudeAxis()
            {
                IntervalLength = 500,
                FontSize = 0.01,
                IsAxisVisible = false
            });

            model.Axes.Add(new MagnitudeAxis()
            {
                IntervalLength = 500,
                FontSize = 0.01,
                AxislineColor = OxyColors.Black,
                MajorGridlineColor = OxyColors.Gray,
                MajorGridlineThickness = 0.7,
                MinorGridlineThickness = 0.6,
                MinorGridlineColor = OxyColors.Gray
            });
            return model;
        }

        public IRIS.Model.PolarPlotModel polarModel = new IRIS.Model.PolarPlotModel();

        public int tn = 0; // 0 == Y/Y

        /// <summary>
        /// Resets the menu checks and refreshes the basis list, but does not redraw; BuildVector
        /// has to be called for the plot to change.
        /// </summary>
        public int Tn
        {
            get
            {
                return tn;
            }
            set
            {
                tn = value;
                UpdateContextMenuItems();
                UpdateListBasisVector();
                NotifyPropertyChanged("Tn");
            }
        }

        /// <summary>
        /// Takes the current polarModel data, creates any missing annotations, sets visibility from
        /// the menu in index order, finds the maxima, and draws the vectors in absolute or
        /// basis-relative mode. It then resizes invisibleLine, rebuilds the labels and redraws the
        /// plot.
        /// </summary>
        public void BuildVector()
        {
            int i = 0;

            // Maxima are reset so that only the current data and visibility count.
            indexMax = 0; max = 0;
            maxI = 0;
            indexMaxI = 0;
            dataLength = polarModel.dataLength;
            dataAngle = polarModel.dataAngle;

            InitVectors();
            // Menu item i drives vector i, which holds because both follow nameVectors order.
            foreach (ListVectors listVector in ContextMenuItems)
            {
                vectors[i].isVisible = listVector.IsChecked;
                vectors[i].UpdateVisibility();
                ++i;
            }

            // maxI and indexMaxI track the longest visible current (indices 0-2); max and indexMax
            // track the longest visible vector of all. For example, with Ia 5, Ib 4 and Ua 220
            // visible, indexMaxI is 0 and indexMax is 3. If nothing is visible, both indexes stay
            // 0.
            for (i = 0; i < dataLength.Length; ++i)
            {
                if (maxI < dataLength[i] && Vectors[i].isVisible && i < 3)
                {
                    maxI = dataLength[i];
                    indexMaxI = i;
                }
                if (max < dataLength[i] && Vectors[i].isVisible)
                {
                    max = dataLength[i];
                    indexMax = i;
                }
            }

            if (absolute)
            {
                AbsoluteAngle();
            }
            else
            {
                AngleVector();
            }
            // The line is rebuilt with the new maximum so the magnitude axis range follows the
            // drawing.
            invisibleLine.Points.Clear();

            invisibleLine.Points.AddRange(new List<DataPoint>
            {
                new DataPoint(0, 0),
                new DataPoint(Vectors[indexMax].visibleLength*1, 0)
            });

            //Label
            UpdateLabels();
            UpdateListBasisVector();
            // Passing true makes OxyPlot update its data from the series, which picks up the new
            // invisibleLine points.
            this.Model.InvalidatePlot(true);
        }
        public double max;
        public double maxI;

        int indexMax;
        int indexMaxI;

        /// <summary>
        /// Builds a flat list of three strings per visible vector, in vector order: name, length
        /// and angle.
        /// </summary>
        public void UpdateLabels()
        {
            var mColl = new ObservableCollection<string>();
            foreach (Vector vector in Vectors)
            {
                if (vector.isVisible)
                {
                    mColl.Add(vector.GetName());
                    mColl.Add(vector.GetLength());
                    mColl.Add(vector.GetAngle());
                }
            }
            Items = mColl;
        }

        /// <summary>
        /// Draws vectors at their own angles. Currents are scaled by max/10; for example, Ia 5 with
        /// max 220 is drawn at length 110. Voltages keep their length, and onlyDirection draws
        /// every vector at length 1. The raw length and angle are always passed as the last two
        /// arguments.
        /// </summary>
        public void AbsoluteAngle()
        {
            for (int i = 0; i < VECTOR_COUNT; ++i)
            {
                if (onlyDirection)
                    Vectors[i].ChangeVectorParam(1, dataAngle[i], dataLength[i], dataAngle[i]);
                else if (i > -1 && i < 3)
                    Vectors[i].ChangeVectorParam((dataLength[i] * max) / 10, dataAngle[i], dataLength[i], dataAngle[i]);
                else Vectors[i].ChangeVectorParam(dataLength[i], dataAngle[i], dataLength[i], dataAngle[i]);
            }
        }

        /// <summary>
        /// Creates only the entries that are still null, so annotations are added to the model
        /// once. Later changes go through ChangeVectorParam. Currents use unit "A" and a stroke
        /// thickness of 3, while the other vectors use "В" and their data length at creation.
        /// </summary>
        public void InitVectors()
        {
            var aUnit = "A";
            var vUnit = "В";
            for (int i = 0; i < VECTOR_COUNT; ++i)
            {
                if (Vectors[i] == null)
                {
                    Vectors[i] = new Vector();
                    if (onlyDirection)
                        Vectors[i].CreateVector(1, dataAngle[i], colorVectors[i], i, nameVectors[i], vUnit);
                    else
                    if (i > -1 && i < 3)
                    {
                        Vectors[i].CreateVector(1, dataAngle[i], colorVectors[i], i, nameVectors[i], aUnit);
                        Vectors[i].StrokeThickness = 3;
                    }
                    else Vectors[i].CreateVector(dataLength[i], dataAngle[i], colorVectors[i], i, nameVectors[i], vUnit);
                    model.Annotations.Add(Vectors[i]);
                }
            }
        }

        /// <summary>
        /// The basis vector is drawn at angle 0. Its angleVector is then read back as angleBasis
        /// and subtracted from every other vector's data angle. For example, with angleBasis 30, a
        /// data angle of 270 is drawn at 240. Currents are scaled by CurrentScale.
        /// </summary>
        public void AngleVector()
        {
            if (onlyDirection)
                Vectors[IndexBasis].ChangeVectorParam(1, 0, dataLength[IndexBasis], dataAngle[IndexBasis]);
            else if (Vectors[IndexBasis].numberVector > -1 && Vectors[IndexBasis].numberVector < 3)
                Vectors[IndexBasis].ChangeVectorParam(dataLength[IndexBasis] * CurrentScale() , 0, dataLength[IndexBasis], dataAngle[IndexBasis]);
            else
                Vectors[IndexBasis].ChangeVectorParam(dataLength[IndexBasis] , 0, dataLength[IndexBasis], dataAngle[IndexBasis]);

            angleBasis = Vectors[IndexBasis].angleVector;

            for (int i = 0; i < VECTOR_COUNT; ++i)
                if (i != IndexBasis) {
                    if (onlyDirection)
                        Vectors[i].ChangeVectorParam(1, dataAngle[i] - angleBasis, dataLength[i], dataAngle[i]);
                    else
                    if (i > -1 && i < 3) {
                            Vectors[i].ChangeVectorParam(dataLength[i] * CurrentScale() , dataAngle[i] - angleBasis, dataLength[i], dataAngle[i]);
                        }
                    else Vectors[i].ChangeVectorParam(dataLength[i], dataAngle[i] - angleBasis, dataLength[i], dataAngle[i]);
                }
        }

        /// <summary>
        /// Scales currents so the longest visible current is drawn at 0.8 of the longest visible
        /// vector. For example, with Ua 220 the longest and a longest current of 5, the factor is
        /// 220 * 0.8 / 5 = 35.2. It returns 0 when that current's length is not positive, which
        /// avoids dividing by zero.
        /// </summary>
        private double CurrentScale()
        {
            if (dataLength[indexMaxI] > 0)
                return dataLength[indexMax] * 0.8 / dataLength[indexMaxI];
            return 0;
        }

        /// <summary>
        /// Returns before InitVectors has run. Otherwise it sets every vector and every menu item
        /// to AllChecked.
        /// </summary>
        public void UpdateVectorsVisible()
        {
            if (Vectors[0] == null)
                return;
            foreach (var vector in Vectors)
            {
                vector.isVisible = AllChecked;
                vector.UpdateVisibility();
            }
            foreach (var check in ContextMenuItems)
            {
                check.IsChecked = AllChecked;
            }
        }


        /// <summary>
        /// Inverse of nameVectors order; any unknown name gives 0, the same as "Ia".
        /// </summary>
        public int NameToIndex(string name)
        {
            switch (name)
            {
                case "Ia":
                    return 0;
                case "Ib":
                    return 1;
                case "Ic":
                    return 2;
                case "Ua":
                    return 3;
                case "Ub":
                    return 4;
                case "Uc":
                    return 5;
                case "Uab":
                    return 6;
                case "Ubc":
                    return 7;
                case "Uca":
                    return 8;
                case "3U0":
                    return 9;
            }
            return 0;
        }

    }
}
