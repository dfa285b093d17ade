/*
 * Plans graft counts for nine scalp areas and drives hair rendering in three views (Side, Top,
 * Back) for every hair style folder on disk. Each area is an FUInput row. Its active mode (FD, OD,
 * CD or SD) fixes TotalgraftsToBeImplanted and the targets FU1 to FU4. recalculate then fits those
 * targets into available counts, carries any shortfall to the size with the largest available
 * count, and reports the result through Needed. The static InitialiseStylePanel reads contours,
 * per-style lengths and style geometry, then builds a HairsSector per style, view and area whose
 * count is that row's FD divided by the view's divider. The instance methods queue colour, length,
 * thickness, count and curve edits onto each view's dispatcher, and AddandCreatePanels layers the
 * sectors' hair paths into hidden canvases that ChangeAllHairsVisibility reveals; hmanager must
 * exist before InitialiseStylePanel, which must run before AddandCreatePanels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;

namespace WpfHairStudio
{
    /// <summary>
    /// Most state is static and shared. InitialiseStylePanel and AddandCreatePanels read rows and
    /// hairsSectors through the single static hmanager, not through the instance they run on.
    /// </summary>
    public class HairAreaManager
    {
        /// <summary>
        /// View names. Index 0, 1 and 2 is the view index used by ctrl, divider and
        /// defaultHairLength and by the middle dimension of hairsSectors. Each name is also the
        /// file extension of that view's data files, such as "hairLengthsAreaWise.Top".
        /// </summary>
        public static string[] ImagesName = new string[] { "Side", "Top", "Back" };
        /// <summary>
        /// Area names in area-index order. rows, CompleteAreasContour and each view's sector array
        /// follow the same order, and the names form file names such as "5a.Side" under AreaData.
        /// </summary>
        public static string[] Areanames = new string[] { 
                                                            "1",//0
                                                            "2",//1
                                                            "3",//2
                                                            "4",//3
                                                            "5a",//4
                                                            "5b",//5
                                                            "6a",//6
                                                            "6b",//7
                                                            "7" //8 
                                                        };

        private static double increaseAreaBy = 0;
        /// <summary>
        /// Default lengths indexed [view][area], used when a style folder has no
        /// hairLengthsAreaWise file for a view. They are then written out as lines of area name, a
        /// space and the length, e.g. "4 0.1" for area 4 in the Top view.
        /// </summary>
        public static double[][] defaultHairLength = new double[][]{
                                                                new double[]{    
                                                                    0.05,                   //1
                                                                    0.05,                   //2
                                                                    0.05,                   //3
                                                                    0.05,                   //4
                                                                    0.05,                   //5a
                                                                    0.05,                   //5b
                                                                    0.05,                   //6a
                                                                    0.05,                   //6b
                                                                    0.05                    //7
                                                                },

                                                                new double[]{    
                                                                     0.1,                   //1
                                                                     0.1,                   //2
                                                                     0.1,                   //3
                                                                     0.1,                   //4
                                                                     0.1,                   //5a
                                                                     0.1,                   //5b
                                                                     0.1,                   //6a
                                                                     0.1,                   //6b
                                                                     0.1                    //7
                                                                },

                                                                    
                                                                 new double[]{   
                                                                      0.2,                  //1
                                                                      0.2,                  //2
                                                                      0.2,                  //3
                                                                      0.2,                  //4
                                                                      0.2,                  //5a
                                                                      0.2,                  //5b
                                                                      0.2,                  //6a
                                                                      0.2,                  //6b
                                                                      0.2                   //7
                                                                 }

                                                    };
        
        /// <summary>
        /// Per-view divisor applied to an area's FD to get that view's count. With FD 1000 the Side
        /// view gets 500 and Top and Back get 1000 each; ChangeHairUnit uses the same divisors.
        /// </summary>
        public static double[] divider = new double[]{2,1,1};
        /// <summary>
        /// Base folder, captured from the working directory when the class is first initialised.
        /// Every data path appends "\AreaData" to it, so changing the working directory later does
        /// not move it.
        /// </summary>
        public static string AreaData = Environment.CurrentDirectory;

        /// <summary>
        /// Loaded styles keyed by style index, which is the position of the style folder in the
        /// directory listing. Each value holds one StyleHair per view, and an entry can stay null
        /// when neither style file format could be read.
        /// </summary>
        public static Dictionary<int, StyleHair[]> HairStylesProfile;

        /// <summary>
        /// Area outlines indexed [view][area]; an entry stays null when its file is missing or
        /// unreadable.
        /// </summary>
        public static Contour[][] CompleteAreasContour;

        /// <summary>
        /// Selects the style used by ChangeStyle, the per-area edit methods and
        /// ChangeAllHairsVisibility; it must stay below the number of loaded styles.
        /// </summary>
        public static int CurrentStyleIndex = 0;
        /// <summary>
        /// The StyleHair array of the current style, one per view. It is set to style 0 after
        /// loading and replaced by ChangeStyle.
        /// </summary>
        public static StyleHair[] regions;
        public static List<Point>[][] directions;
        /// <summary>
        /// Style folder names in style-index order, bound as the item source of the style name list
        /// after loading.
        /// </summary>
        public static List<String> styleNames;
        /// <summary>
        /// One list entry per style, a Grid holding the style's logo and name, created on the UI
        /// thread.
        /// </summary>
        public static List<Grid> styles;
        /// <summary>
        /// Side, Top and Back image controls in ImagesName order. Their dispatchers run all queued
        /// hair edits, and their template image size sets each sector's width and height.
        /// </summary>
        public static ImageControl[] ctrl;

        /// <summary>
        /// Nine planning rows, one per area in Areanames order; InitialiseStylePanel reads
        /// rows[area].FD to size each sector.
        /// </summary>
        public ObservableCollection<FUInput> rows { get; set; }
        public static List<Point>[][] centersOfRegions;//3 lists  for each category of image
        private Vector[] gd = new Vector[]{
                new Vector(1,8),
                new Vector(1,0),
                new Vector(0,1)
        };

        private bool isChangeHairUnit = false;
        /// <summary>
        /// Each curviness flag is checked by the matching ChangeHairCurviness method before it
        /// queues work, and is cleared at the end of that queued work.
        /// </summary>
        private bool isChangeHairCurviness1 = false;
        private bool isChangeHairCurviness2 = false;
        private bool isChangeHairCurviness3 = false;
        /// <summary>
        /// Set before and cleared right after the queuing loop in ChangeHairLengthBy. It therefore
        /// blocks re-entry only while work is being queued, not while the queued work runs.
        /// </summary>
        private bool isHairLengthChangeRunning = false;
        /// <summary>
        /// Cleared by the background task once all colour work is queued, so a second colour change
        /// is ignored only until then.
        /// </summary>
        private bool isColorChangeRunning = false;

        /// <summary>
        /// One area's graft plan. The active mode sets TotalgraftsToBeImplanted and the targets FU1
        /// to FU4, which are weighted 1, 2, 3 and 4 when totals are balanced. recalculate turns the
        /// targets into assigned counts AFU1 to AFU4 against availability and records what could
        /// not be met in the NeededMore counters. Setters raise PropertyChanged so bound views
        /// refresh, and rows sort by Priority.
        /// </summary>
        public class FUInput : IComparable<FUInput>, INotifyPropertyChanged
        {
            /// <summary>
            /// The total the active mode plans for: FD, OD, CD or SD, copied when that mode is
            /// switched on. reAdjustFUs balances the targets against it, and Needed subtracts
            /// assigned counts from it.
            /// </summary>
            public int TotalgraftsToBeImplanted;

            /// <summary>
            /// Raises PropertyChanged only when a handler is attached.
            /// </summary>
            public void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
            }

            /// <summary>
            /// Rows start selected. Select's setter resets the modes and use flags whenever it is
            /// assigned.
            /// </summary>
            private bool sel = true;
            private bool useFd;
            private int fd;
            private int od;
            private int cd;
            private bool useOD;
            private bool useCD;
            /// <summary>
            /// Four targets given by setSD. _SD copies them into fu1 to fu4 only when this array is
            /// non-null.
            /// </summary>
            private int[] suggestedFUs;
            private bool useSD;
            private int sd;

            /// <summary>
            /// Use flags for sizes one to four. Needed subtracts only assigned counts whose flag is
            /// set. For sizes two to four, a false flag makes the matching FUxAdjusted assign zero
            /// and carry the whole target to the size with the largest available count.
            /// </summary>
            private bool u1 = true;
            private bool u2 = true;
            private bool u3 = true;
            private bool u4 = true;

            /// <summary>
            /// Base targets for the four sizes, supplied by the constructor. The FD, OD and CD
            /// modes copy them scaled by 1, 0.75 and 0.5, so the array needs four elements.
            /// </summary>
            private int[] desiredFUs;
            private int fu1;
            private int afu1;
            private int fu2;
            private int afu2;
            private int fu3;
            private int afu3;
            private int fu4;
            private int afu4;
            private String originalType;

            /// <summary>
            /// False only when the row was built as "Hairline". Type then reports "Hairline", which
            /// switches recalculate and Needed to their hairline rules.
            /// </summary>
            public bool willbeDensity = true;

            /// <summary>
            /// Shortfall counters per size. recalculate and the FUxAdjusted methods fill them and
            /// fillRemaining drains them. Any positive value makes RequireMore true and changes how
            /// Needed is computed.
            /// </summary>
            public int noOneNeededMore = 0;
            public int noTwoNeededMore = 0;
            public int noThreeNeededMore = 0;
            public int noFourNeededMore = 0;

            /// <summary>
            /// When set, every change to FU1 to FU4 reruns recalculate against these four available
            /// counts.
            /// </summary>
            public int[] FUsAvailableForThisArea;

            public Vector3D getDirectionOfHair = new Vector3D(0, 0, -1);

            /// <summary>
            /// desiredFUs is stored before the FD setter runs, because that setter switches on _FD,
            /// which reads desiredFUs[0] to [3]. FD then derives od and cd: FD 750 gives od 562 and
            /// cd 375.
            /// </summary>
            public FUInput(int Priority, String AreaName, int FD, String Type,int[] desiredFUs)
            {
                this.desiredFUs = desiredFUs;
                originalType = Type;
                if (Type == "Hairline")
                    willbeDensity = false;
                else
                    willbeDensity = true;
                this.Priority = Priority;
                Area = AreaName;
                this.FD = FD;
                this.Type = Type;
                _FD = true;
            }
            
            /// <summary>
            /// Scales a count by 1, 1.5 or 2 for type 2, type 3 or any other value; 100 with type 3
            /// gives 150.
            /// </summary>
            private int NoOfHairs(int Total2FU, int type)
            {
                if (type == 2)
                    return Total2FU;
                else if (type == 3)
                    return (int)(1.5 * Total2FU);
                else
                    return 2 * Total2FU;
            }

            /// <summary>
            /// Inverse of NoOfHairs with truncation. Type 2 returns the count, type 3 divides by
            /// 1.5 and any other type halves it, so 100 gives 66 with type 3 and 50 with type 4.
            /// AFU3's setter calls it with type 3.
            /// </summary>
            private int NoOfFUHairsNeeded(int Remaining2FU, int type)
            {
                if (type == 2)
                    return Remaining2FU;
                else if (type == 3)
                    return (int)(Remaining2FU / 1.5);
                else
                    return Remaining2FU / 2;
            }

            /// <summary>
            /// Sets the assigned count for size index 0 to 3, or adds to it when isRelative is
            /// true. It goes through the property, so Needed is refreshed; any other index changes
            /// nothing.
            /// </summary>
            public void setValueAFU(int index, int value, bool isRelative = false)
            {
                switch (index)
                {
                    case 0:
                        if (isRelative) AFU1 += value; else AFU1 = value;
                        break;
                    case 1:
                        if (isRelative) AFU2 += value; else AFU2 = value;
                        break;
                    case 2:
                        if (isRelative) AFU3 += value; else AFU3 = value;
                        break;
                    case 3:
                        if (isRelative) AFU4 += value; else AFU4 = value;
                        break;
                }
            }

            public int Priority
            {
                get;
                set;
            }

            /// <summary>
            /// Deselecting clears every mode and use flag, so Type reads "Not Used" and Needed
            /// returns 0. Selecting sets all use flags and switches on OD mode: _OD's setter turns
            /// the other modes off and loads 0.75 of desiredFUs, and the later false assignments to
            /// _FD and _SD leave it on. The use flags are written straight to their fields, so
            /// their changes are raised explicitly below.
            /// </summary>
            public bool Select
            {
                get
                {
                    return sel;
                }
                set
                {
                    sel = value;

                    if (!sel)
                    {
                        _CD = false;
                        _OD = false;
                        _FD = false;
                        _SD = false;
                        u1 = false;
                        u2 = false;
                        u3 = false;
                        u4 = false;
                        Needed = 0;
                    }
                    else
                    {
                        _CD = false;
                        _OD = true;
                        _FD = false;
                        _SD = false;
                        u1 = true;
                        u2 = true;
                        u3 = true;
                        u4 = true;
                        Needed = 0;
                    }
                    NotifyPropertyChanged("Use1");
                    NotifyPropertyChanged("Use2");
                    NotifyPropertyChanged("Use3");
                    NotifyPropertyChanged("Use4");
                    NotifyPropertyChanged("Select");
                    NotifyPropertyChanged("Type");

                }
            }

            public String Area
            {
                get;
                set;
            }

            /// <summary>
            /// Switching FD mode on turns the other three modes off, plans for FD, restores fu1 to
            /// fu4 to desiredFUs and clears every shortfall. Switching it off only stores the flag.
            /// Assigning Type ignores the value and raises a change named originalType.
            /// </summary>
            public bool _FD
            {
                get
                {
                    return useFd;
                }
                set
                {
                    useFd = value;

                    if (useFd)
                    {
                        _OD = false; _CD = false; _SD = false;
                        TotalgraftsToBeImplanted = FD; Needed = 0;

                        fu1 = desiredFUs[0];
                        fu2 = desiredFUs[1];
                        fu3 = desiredFUs[2];
                        fu4 = desiredFUs[3];

                        noOneNeededMore = noTwoNeededMore = noThreeNeededMore = noFourNeededMore = 0;

                        NotifyPropertyChanged("FU1");
                        NotifyPropertyChanged("FU2");
                        NotifyPropertyChanged("FU3");
                        NotifyPropertyChanged("FU4");
                    }
                    Type = "";
                    NotifyPropertyChanged("_FD");
                }
            }

            /// <summary>
            /// Setting FD recomputes od and cd from it, truncated, so FD 1000 gives od 750 and cd
            /// 500. Unlike OD, CD and SD, it also switches the active mode to FD.
            /// </summary>
            public int FD
            {
                get
                {
                    return fd;
                }
                set
                {
                    fd = value;
                    od = (int)(0.75 * fd);
                    cd = (int)(0.5 * fd);
                    _FD = true;
                    Needed = 0;
                    NotifyPropertyChanged("FD");
                }
            }

            /// <summary>
            /// Switching OD mode on plans for OD and loads three quarters of desiredFUs, truncated;
            /// for area 2, {660, 340, 0, 0} becomes {495, 255, 0, 0}. The other modes are switched
            /// off first so only one flag stays set.
            /// </summary>
            public bool _OD
            {
                get
                {
                    return useOD;
                }
                set
                {
                    useOD = value;

                    if (useOD)
                    {
                        _FD = false; _CD = false; _SD = false;

                        TotalgraftsToBeImplanted = OD; Needed = 0;

                        fu1 = (int)(0.75 * desiredFUs[0]);
                        fu2 = (int)(0.75 * desiredFUs[1]);
                        fu3 = (int)(0.75 * desiredFUs[2]);
                        fu4 = (int)(0.75 * desiredFUs[3]);

                        NotifyPropertyChanged("FU1");
                        NotifyPropertyChanged("FU2");
                        NotifyPropertyChanged("FU3");
                        NotifyPropertyChanged("FU4");
                        noOneNeededMore = noTwoNeededMore = noThreeNeededMore = noFourNeededMore = 0;
                    }
                    NotifyPropertyChanged("_OD");
                }
            }

            /// <summary>
            /// Setting OD works back to fd by dividing by 0.75, then halves fd for cd, truncating
            /// each step. So 750 gives fd 1000 and cd 500, but 562 gives fd 749. The active mode
            /// and TotalgraftsToBeImplanted are left unchanged.
            /// </summary>
            public int OD
            {
                get
                {
                    return od;
                }
                set
                {
                    od = value;
                    fd = (int)(od / 0.75);
                    cd = (int)(0.5 * fd);
                    Needed = 0;
                    NotifyPropertyChanged("OD");
                }
            }

            /// <summary>
            /// Switching CD mode on plans for CD, loads half of desiredFUs (truncated) and clears
            /// the shortfalls. Area 3's {1056, 544, 0, 0} becomes {528, 272, 0, 0}.
            /// </summary>
            public bool _CD
            {
                get
                {
                    return useCD;
                }
                set
                {
                    useCD = value;

                    if (useCD)
                    {
                        _FD = false; _OD = false; _SD = false;
                        TotalgraftsToBeImplanted = CD; Needed = 0;

                        fu1 = (int)(0.5 * desiredFUs[0]);
                        fu2 = (int)(0.5 * desiredFUs[1]);
                        fu3 = (int)(0.5 * desiredFUs[2]);
                        fu4 = (int)(0.5 * desiredFUs[3]);
                        noOneNeededMore = noTwoNeededMore = noThreeNeededMore = noFourNeededMore = 0;

                        NotifyPropertyChanged("FU1");
                        NotifyPropertyChanged("FU2");
                        NotifyPropertyChanged("FU3");
                        NotifyPropertyChanged("FU4");
                    }

                    NotifyPropertyChanged("_CD");
                }
            }

            /// <summary>
            /// Setting cd works back to fd by dividing by 0.5, then sets od to three quarters of fd.
            /// Example: cd = 500 gives fd = 1000 and od = 750.
            /// </summary>
            public int CD
            {
                get
                {
                    return cd;
                }
                set
                {
                    cd = value;
                    fd = (int)(cd / 0.5);
                    od = (int)(0.75 * fd);
                    Needed = 0;
                    NotifyPropertyChanged("CD");
                }
            }

            /// <summary>
            /// Switching SD mode on plans for SD. fu1 to fu4 take suggestedFUs and the shortfalls
            /// are cleared only after setSD has supplied them. Otherwise the previous mode's
            /// targets and shortfalls remain.
            /// </summary>
            public bool _SD
            {
                get
                {
                    return useSD;
                }
                set
                {
                    useSD = value;

                    if (useSD)
                    {
                        _FD = false; _OD = false; _CD = false;
                        TotalgraftsToBeImplanted = SD; Needed = 0;

                        if (suggestedFUs != null)
                        {
                            fu1 = suggestedFUs[0];
                            fu2 = suggestedFUs[1];
                            fu3 = suggestedFUs[2];
                            fu4 = suggestedFUs[3];
                            noOneNeededMore = noTwoNeededMore = noThreeNeededMore = noFourNeededMore = 0;

                            NotifyPropertyChanged("FU1");
                            NotifyPropertyChanged("FU2");
                            NotifyPropertyChanged("FU3");
                            NotifyPropertyChanged("FU4");
                        }
                    }

                    NotifyPropertyChanged("_SD");
                }
            }

            /// <summary>
            /// Stores SD only. It is not linked to the other totals and does not update
            /// TotalgraftsToBeImplanted until _SD is switched on.
            /// </summary>
            public int SD
            {
                get
                {
                    return sd;
                }
                set
                {
                    sd = value;
                    Needed = 0;
                    NotifyPropertyChanged("SD");
                }
            }

            /// <summary>
            /// Use1 and Use2 also raise Needed, because Needed subtracts only assigned counts whose
            /// flag is set. Use3 and Use4 below raise only their own change.
            /// </summary>
            public bool Use1
            {
                get
                {
                    return u1;
                }
                set
                {
                    u1 = value;
                    Needed = 0;
                    NotifyPropertyChanged("Use1");
                }
            }

            /// <summary>
            /// The getter writes any negative target back as 0 before returning it, which is how
            /// negative shifts from reAdjustFUs are clamped. The setter stores the value, shifts
            /// the other three targets toward TotalgraftsToBeImplanted, and reruns recalculate when
            /// availability is known.
            /// </summary>
            public int FU1
            {
                get
                {
                    if (fu1 < 0) fu1 = 0;
                    return fu1;
                }
                set
                {

                    fu1 = value;
                    reAdjustFUs(0, fu1);
                    if (FUsAvailableForThisArea != null)
                        recalculate(FUsAvailableForThisArea);
                    NotifyPropertyChanged("FU1");
                }
            }

            /// <summary>
            /// Assigned count for size one, set by recalculate and fillRemaining; writing it
            /// refreshes Needed.
            /// </summary>
            public int AFU1
            {
                get
                {
                    return afu1;
                }
                set
                {
                    afu1 = value;
                    Needed = 0;
                    NotifyPropertyChanged("AFU1");
                }
            }

            public bool Use2
            {
                get
                {
                    return u2;
                }
                set
                {
                    u2 = value;
                    Needed = 0;
                    NotifyPropertyChanged("Use2");
                }
            }

            /// <summary>
            /// Same steps as FU1 for size two; reAdjustFUs treats index 1 as the changed target.
            /// </summary>
            public int FU2
            {
                get
                {
                    if (fu2 < 0) fu2 = 0;
                    return fu2;
                }
                set
                {
                    fu2 = value;
                    reAdjustFUs(1, fu2);
                    if (FUsAvailableForThisArea != null)
                        recalculate(FUsAvailableForThisArea);
                    NotifyPropertyChanged("FU2");
                }
            }

            public int AFU2
            {
                get
                {
                    return afu2;
                }
                set
                {
                    afu2 = value;
                    Needed = 0;
                    NotifyPropertyChanged("AFU2");
                }
            }

            public bool Use3
            {
                get
                {
                    return u3;
                }
                set
                {
                    u3 = value;
                    NotifyPropertyChanged("Use3");
                }
            }

            /// <summary>
            /// Same steps as FU1 for size three, with index 2 held fixed in reAdjustFUs.
            /// </summary>
            public int FU3
            {
                get
                {
                    if (fu3 < 0) fu3 = 0;
                    return fu3;
                }
                set
                {
                    fu3 = value;
                    reAdjustFUs(2, fu3);
                    if (FUsAvailableForThisArea != null)
                        recalculate(FUsAvailableForThisArea);
                    NotifyPropertyChanged("FU3");
                }
            }

            /// <summary>
            /// When a positive assigned count falls short of FU3 and size four is not in use, FU4
            /// is set to TotalgraftsToBeImplanted divided by 1.5 (1000 gives 666). That FU4
            /// assignment itself runs reAdjustFUs and, when availability is set, recalculate. Any
            /// positive count also sets u3 directly, without raising Use3.
            /// </summary>
            public int AFU3
            {
                get
                {
                    return afu3;
                }
                set
                {
                    afu3 = value;
                    if (afu3 > 0)
                    {
                        if (afu3 < fu3)
                        {
                            if (!u4)
                            { FU4 = NoOfFUHairsNeeded(TotalgraftsToBeImplanted, 3); }
                        }
                        if (!u3)
                        {
                            u3 = true;
                        }

                    }

                    Needed = 0;
                    NotifyPropertyChanged("AFU3");
                }
            }

            public bool Use4
            {
                get
                {
                    return u4;
                }
                set
                {
                    u4 = value;

                    NotifyPropertyChanged("Use4");

                }
            }

            /// <summary>
            /// Same steps as FU1 for size four, with index 3 held fixed in reAdjustFUs.
            /// </summary>
            public int FU4
            {
                get
                {
                    if (fu4 < 0) fu4 = 0;
                    return fu4;
                }
                set
                {
                    fu4 = value;
                    reAdjustFUs(3, fu4);
                    if (FUsAvailableForThisArea != null)
                        recalculate(FUsAvailableForThisArea);
                    NotifyPropertyChanged("FU4");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public int AFU4
            {
                get
                {
                    return afu4;
                }
                set
                {
                    afu4 = value;

                    Needed = 0;

                    NotifyPropertyChanged("AFU4");
                }
            }

        

            /// <summary>
            /// Reports "Not Used" for a deselected row, otherwise "Density" unless the row was
            /// built as "Hairline". Checks against "Hairline" in recalculate and Needed therefore
            /// take the density path for deselected rows.
            /// </summary>
            public String Type
            {
                get
                {
                    if (Select)
                    {
                        if(willbeDensity)
                        return "Density";
                        else
                        return originalType;
                    }
                    else
                        return "Not Used";
                }
                set
                {
                    NotifyPropertyChanged("originalType");
                }
            }

            /// <summary>
            /// While any shortfall exists, the result is the weighted shortfall one/2 + two +
            /// three×1.5 + four×2, where one/2 is integer division: 10 of size two and 4 of size
            /// three give 16. Otherwise it is the total minus each assigned count whose use flag is
            /// set, with size one weighted 1 for hairline rows and 2 for others; total 750 with 495
            /// and 255 assigned gives 0. The result is negative when more is assigned than planned.
            /// </summary>
            public int Needed
            {
                get
                {
                    if (!sel) return 0;
                    else
                    {
                        int temp = (int)(noOneNeededMore / 2 + noTwoNeededMore + noThreeNeededMore * 1.5 + noFourNeededMore * 2);
                        if (!(temp > 0))
                        {
                            if (Type == "Hairline")
                            {
                                temp = TotalgraftsToBeImplanted;
                                if (Use1) temp -= AFU1;
                                if (Use2) temp -= AFU2;
                                if (Use3) temp -= (int)(AFU3 * 1.5);
                                if (Use4) temp -= AFU4 * 2;
                            }
                            else
                            {
                                temp = TotalgraftsToBeImplanted;
                                if (Use1) temp -= AFU1 * 2;
                                if (Use2) temp -= AFU2;
                                if (Use3) temp -= (int)(AFU3 * 1.5);
                                if (Use4) temp -= AFU4 * 2;
                            }
                            return temp;
                        }
                        else
                            return temp;
                    }
                }
                // The assigned value is ignored. Writing Needed only raises its change, so
                // bindings reread the computed getter.
                set
                {
                    NotifyPropertyChanged("Needed");
                }
            }

            /// <summary>
            /// True while any shortfall counter is positive. Its setter stores nothing, so
            /// assigning it has no effect on the result.
            /// </summary>
            public bool RequireMore
            {
                get
                {
                    return ((noOneNeededMore > 0) || (noTwoNeededMore > 0) || (noThreeNeededMore > 0) || (noFourNeededMore > 0));
                }
                set
                {

                }
            }

            /// <summary>
            /// Covers shortfalls of sizes one to three from the remaining pool. A shortfall smaller
            /// than its pool is taken whole; otherwise the pool is emptied and the rest stays in
            /// the counter. Leftovers are then converted to size four as one/4 + two/2 + three/1.5,
            /// the first two by integer division, replacing any earlier size-four shortfall, and
            /// drawn from remaining[3] the same way. Example: 300 short of size two with 100 left
            /// gives AFU2 += 100, then 100 of size four. The array passed in is changed and
            /// returned.
            /// </summary>
            public int[] fillRemaining(int[] remaining)
            {
                if (noOneNeededMore != 0)
                    if (noOneNeededMore < remaining[0])
                    {
                        AFU1 += noOneNeededMore;
                        remaining[0] -= noOneNeededMore;
                        Use1 = true;
                    }
                    else
                    {
                        AFU1 += remaining[0];
                        noOneNeededMore -= remaining[0];
                        remaining[0] = 0;
                        Use1 = true;
                    }

                if (noTwoNeededMore != 0)
                    if (noTwoNeededMore < remaining[1])
                    {
                        AFU2 += noTwoNeededMore;
                        remaining[1] -= noTwoNeededMore;
                        Use2 = true;
                    }
                    else
                    {
                        AFU2 += remaining[1];
                        noTwoNeededMore -= remaining[1];
                        remaining[1] = 0;
                        Use2 = true;
                    }

                if (noThreeNeededMore != 0)
                    if (noThreeNeededMore < remaining[2])
                    {
                        AFU3 += noThreeNeededMore;
                        remaining[2] -= noThreeNeededMore;
                        Use3 = true;
                    }
                    else
                    {
                        AFU3 += remaining[2];
                        noThreeNeededMore -= remaining[2];
                        remaining[2] = 0;
                        Use3 = true;
                    }

                noFourNeededMore = (int)(noOneNeededMore / 4 + noTwoNeededMore / 2 + noThreeNeededMore / 1.5);
                noOneNeededMore = noTwoNeededMore = noThreeNeededMore = 0;

                if (noFourNeededMore != 0)
                    if (noFourNeededMore < remaining[3])
                    {
                        AFU4 += noFourNeededMore;
                        remaining[3] -= noFourNeededMore;
                        Use4 = true;
                    }
                    else
                    {
                        AFU4 += remaining[3];
                        noFourNeededMore -= remaining[3];
                        remaining[3] = 0;
                        Use4 = true;
                    }
                return remaining;
            }

            /// <summary>
            /// Assigns size four. With Use4 set and FU4 plus its shortfall within FUsAvailable[3],
            /// it takes all of it. Otherwise it takes the available count (0 when unused) and
            /// converts the rest for the size with the largest available count, taking the first
            /// index on ties: ×1.5 for size three, ×2 for size two, ×4 for size one. If size four
            /// itself is largest, the rest is not carried to any counter. Example: FU4 100 with
            /// available {0, 500, 50, 40} gives AFU4 40 and 120 more of size two.
            /// </summary>
            private void FU4Adjusted(int[] FUsAvailable)
            {
                if (FU4 + noFourNeededMore > 0)//if subtituted in case of 1.5 and 2 comes to more than FU 4 available .... count it to FU 3 and substute 2  FU3 =3 FU4
                {
                    if (Use4)
                    {
                        if (!((FU4 + noFourNeededMore) > FUsAvailable[3]))
                        {
                            AFU4 = FU4 + noFourNeededMore;
                        }
                        else
                        {
                            AFU4 = FUsAvailable[3];
                            int index = Array.IndexOf(FUsAvailable, FUsAvailable.Max());
                            if (index == 2)
                            {
                                noThreeNeededMore += (int)((FU4 + noFourNeededMore - AFU4) * 1.5);
                            }
                            else if (index == 1)
                            {
                                noTwoNeededMore += (FU4 + noFourNeededMore - AFU4) * 2;
                            }
                            else if (index == 0)
                            {
                                noOneNeededMore += (FU4 + noFourNeededMore - AFU4) * 4;
                            }
                        }
                    }
                    else
                    {
                        AFU4 = 0;
                        int index = Array.IndexOf(FUsAvailable, FUsAvailable.Max());
                        if (index == 2)
                        {
                            noThreeNeededMore += (int)((FU4 + noFourNeededMore - AFU4) * 1.5 );
                        }
                        else if (index == 1)
                        {
                            noTwoNeededMore += (FU4 + noFourNeededMore - AFU4) * 2;
                        }
                        else if (index == 0)
                        {
                            noOneNeededMore += (FU4 + noFourNeededMore - AFU4) * 4;
                        }
                    }
                    noFourNeededMore = 0;
                }
            }

            /// <summary>
            /// Assigns size three the same way as FU4Adjusted. A remainder goes to size four
            /// divided by 1.5, to size two times 1.5, or to size one times 3, truncated. Example:
            /// FU3 90 with 30 available and size two largest gives AFU3 30 and 90 more of size two.
            /// </summary>
            private void FU3Adjusted(int[] FUsAvailable)
            {
                if (FU3 + noThreeNeededMore > 0)
                {
                    if (Use3)
                    {
                        if (!((FU3 + noThreeNeededMore) > FUsAvailable[2]))
                        {
                            AFU3 = FU3 + noThreeNeededMore;
                        }
                        else
                        {
                            AFU3 = FUsAvailable[2];
                            int index = Array.IndexOf(FUsAvailable, FUsAvailable.Max());
                            if (index == 3)
                            {
                                noFourNeededMore += (int)((FU3 + noThreeNeededMore - AFU3) / 1.5);
                            }
                            else if (index == 1)
                            {
                                noTwoNeededMore += (int)((FU3 + noThreeNeededMore - AFU3) * 1.5);
                            }
                            else if (index == 0)
                            {
                                noOneNeededMore += (FU3 + noThreeNeededMore - AFU3) * 3;
                            }
                        }
                    }
                    else
                    {
                        AFU3 = 0;
                        int index = Array.IndexOf(FUsAvailable, FUsAvailable.Max());
                        if (index == 3)
                        {
                            noFourNeededMore += (int)((FU3 + noThreeNeededMore - AFU3) / 1.5);
                        }
                        else if (index == 1)
                        {
                            noTwoNeededMore += (int)((FU3 + noThreeNeededMore - AFU3) * 1.5);
                        }
                        else if (index == 0)
                        {
                            noOneNeededMore += (FU3 + noThreeNeededMore - AFU3) * 3;
                        }
                    }
                    noThreeNeededMore = 0;
                }
            }

            /// <summary>
            /// Assigns size two the same way as FU4Adjusted. A remainder goes to size three divided
            /// by 1.5, to size four halved, or to size one doubled. Example: FU2 1000 with
            /// available {0, 200, 500, 0} gives AFU2 200 and (int)(800 / 1.5) = 533 more of size
            /// three.
            /// </summary>
            public void FU2Adjusted(int[] FUsAvailable)
            {
                if (FU2 + noTwoNeededMore > 0)
                {
                    if (Use2)
                    {
                        if (!((FU2 + noTwoNeededMore) > FUsAvailable[1]))
                        {
                            AFU2 = FU2 + noTwoNeededMore;
                        }
                        else
                        {
                            AFU2 = FUsAvailable[1];
                            int index = Array.IndexOf(FUsAvailable, FUsAvailable.Max());
                            if (index == 2)
                            {
                                noThreeNeededMore += (int)((FU2 + noTwoNeededMore - AFU2) / 1.5);
                            }
                            if (index == 3)
                            {
                                noFourNeededMore += (FU2 + noTwoNeededMore - AFU2) / 2;
                            }
                            if (index == 0)
                            {
                                noOneNeededMore += (FU2 + noTwoNeededMore - AFU2) * 2;
                            }
                        }
                    }
                    else
                    {
                        AFU2 = 0;
                        int index = Array.IndexOf(FUsAvailable, FUsAvailable.Max());
                        if (index == 2)
                        {
                            noThreeNeededMore += (int)((FU2 + noTwoNeededMore - AFU2) / 1.5);
                        }
                        if (index == 3)
                        {
                            noFourNeededMore += (FU2 + noTwoNeededMore - AFU2) / 2;
                        }
                        if (index == 0)
                        {
                            noOneNeededMore += (FU2 + noTwoNeededMore - AFU2) * 2;
                        }
                    }
                    noTwoNeededMore = 0;
                }
            }

            /// <summary>
            /// Rebuilds the assignment from the current targets. Assigned counts and shortfalls are
            /// first cleared through their fields, without notifications, and a null argument
            /// returns null after that clear. Sizes two, three and four are assigned in that order,
            /// so a remainder carried to a later size is absorbed in the same pass. The returned
            /// array is a fresh copy of the input holding the pools still unused after
            /// fillRemaining.
            /// </summary>
            public int[] recalculate(int[] FUsAvailable)//1 2 3 4
            {
                afu1 = afu2 = afu3 = afu4 = 0;
                noOneNeededMore = noTwoNeededMore = noThreeNeededMore = noFourNeededMore = 0;

                if (FUsAvailable == null)
                    return null;
                else
                {

                    int[] remaining = (int[])FUsAvailable.Clone();

                    if (Type == "Hairline")
                    {
                        // The size-one pool must strictly exceed FU1. Otherwise the whole pool is
                        // assigned and the remainder is converted, truncated, for the largest
                        // pool: halves for size two, thirds for size three or quarters for size
                        // four. Nothing is carried when size one itself is largest, and Use1 is
                        // switched on either way.
                        if (FU1 < FUsAvailable[0])
                        {
                            AFU1 = FU1;
                        }
                        else
                        {
                            AFU1 = FUsAvailable[0];
                            int index = Array.IndexOf(FUsAvailable, FUsAvailable.Max());
                            if (index == 1)
                            {
                                noTwoNeededMore = (FU1 - AFU1) / 2;
                            }
                            if (index == 2)
                            {
                                noThreeNeededMore = (FU1 - AFU1) / 3;
                            }
                            if (index == 3)
                            {
                                noFourNeededMore = (FU1 - AFU1) / 4;
                            }
                        }
                        Use1 = true;
                    }
                    else
                    {
                        // For non-hairline rows the size-one target is added to fu2 and zeroed in
                        // the fields. FU1 and FU2 keep the moved values afterwards, without a
                        // change notification.
                        if (FU1 > 0)
                        {
                            fu2 += fu1; fu1 = 0;
                        }
                    }

                    // The size-one pool is zeroed while sizes two to four are assigned, so their
                    // largest-pool search picks size one only when no other pool is positive. It
                    // is restored afterwards because the caller's array is changed directly.
                    var temp = FUsAvailable[0];
                    FUsAvailable[0] = 0;
                    FU2Adjusted(FUsAvailable);
                    FU3Adjusted(FUsAvailable);
                    FU4Adjusted(FUsAvailable);
                    FUsAvailable[0] = temp;

                    // Unused stock per size after assignment. For non-hairline rows AFU1 is 0, so
                    // the whole size-one pool stays open to fillRemaining.
                    remaining[0] = FUsAvailable[0] - AFU1;
                    remaining[1] = FUsAvailable[1] - AFU2;
                    remaining[2] = FUsAvailable[2] - AFU3;
                    remaining[3] = FUsAvailable[3] - AFU4;

                    remaining = fillRemaining(remaining);

                    // Raises Needed so bound views reread it after the new assignment.
                    Needed = 0;
                    RequireMore = false;

                    return remaining;
                }
            }

            /// <summary>
            /// Shifts the other three targets after one changes, so the weighted total FU1 + 2·FU2
            /// + 3·FU3 + 4·FU4 approaches TotalgraftsToBeImplanted. The remainder r is weighted by
            /// size and then divided by that size, so each other target moves by about r over the
            /// sum of the other sizes, truncated. Example: total 1000, all targets 0, FU2 set to
            /// 400 gives r = 200 and a size sum of 8. FU1, FU3 and FU4 each gain 25, and 25 + 800 +
            /// 75 + 100 = 1000.
            /// </summary>
            public void reAdjustFUs(int index, int value)
            {
                var total = TotalgraftsToBeImplanted;

                // Read through the getters, which clamp negative fields to 0. The changed target
                // is already stored but is left out of sum.
                var currentFUs = new int[] { FU1, FU2, FU3, FU4 };

                int sum = 0;
                for (int i = 0; i < 4; i++)
                    if (i != index)
                        sum += (i + 1) * currentFUs[i];

                // A negative r lowers the other targets; any that fall below 0 are clamped on
                // their next read.
                var r = total - sum - value * (index + 1);

                double[] weights = new double[] { 0, 0, 0, 0 };
                for (int i = 0; i < 4; i++) if (i != index) weights[i] = (i + 1);

                double weightSum = weights.Sum();

                for (int i = 0; i < 4; i++) weights[i] = weights[i] / weightSum;

                fu1 += (int)(r * weights[0] / 1);
                fu2 += (int)(r * weights[1] / 2);
                fu3 += (int)(r * weights[2] / 3);
                fu4 += (int)(r * weights[3] / 4);

                if (index != 0) NotifyPropertyChanged("FU1");
                if (index != 1) NotifyPropertyChanged("FU2");
                if (index != 2) NotifyPropertyChanged("FU3");
                if (index != 3) NotifyPropertyChanged("FU4");

            }

            /// <summary>
            /// Orders rows by Priority; a null row sorts before any row.
            /// </summary>
            public int CompareTo(FUInput other)
            {
                if (other == null) return 1;
                return Priority.CompareTo(other.Priority);
            }

            public void NotifyAll()
            {

            }


            /// <summary>
            /// fus holds the SD total at index 0 and four size targets at indexes 1 to 4, so it
            /// needs five elements. The targets and SD are stored before _SD is switched on,
            /// because that setter copies both.
            /// </summary>
            public void setSD(int[] fus)
            {
                suggestedFUs = new int[] { fus[1], fus[2], fus[3], fus[4] };
                SD = fus[0];
                _SD = true;
            }

        }

        /// <summary>
        /// Rendered hair per [style][view][area], filled by InitialiseStylePanel. An area entry
        /// stays null when its style data had no complete area.
        /// </summary>
        public HairsSector[][][] hairsSectors;


        /// <summary>
        /// Shared instance, set by the constructor with an argument or by
        /// initialiseHairAreaManager. The static loaders read its rows and store its hairsSectors.
        /// </summary>
        public static HairAreaManager hmanager;


        /// <summary>
        /// Leaves rows null; initialiseHairAreaManager fills them after calling it.
        /// </summary>
        public HairAreaManager()
        {
        }
        /// <summary>
        /// The nine rows follow the order of Areanames, because sectors are built from rows by area
        /// index.
        /// </summary>
        public HairAreaManager(int x)
        {
            rows = new ObservableCollection<FUInput>();
            // In each row the desiredFUs sum to FD (495 + 255 = 750 for area 1). Priority sets the
            // sort order independently of area order.
            rows.Add(new FUInput(8, "1", 750, "Hairline",new int[]{495,255,0,0}));
            rows.Add(new FUInput(1, "2", 1000, "Hairline",new int[]{660,340,0,0}));
            rows.Add(new FUInput(2, "3", 1600, "Hairline",new int[]{1056,544,0,0}));
            rows.Add(new FUInput(5, "4", 1000, "Density",new int[]{0,1000,0,0}));
            rows.Add(new FUInput(6, "5a", 600, "Density",new int[]{0,600,0,0}));
            rows.Add(new FUInput(7, "5b", 600, "Density",new int[]{0,600,0,0}));
            rows.Add(new FUInput(3, "6a", 500, "Density",new int[]{0,500,0,0}));
            rows.Add(new FUInput(4, "6b", 500, "Density",new int[]{0,500,0,0}));
            rows.Add(new FUInput(9, "7", 750, "Density",new int[]{0,750,0,0}));

            // Needs the main control and its progress display to exist already.
            HairTransplantMainControl.Current.progress.setStatus("[Info :] Parsing and loading hair implantation areas geometries");
            hmanager = this;
        }

        /// <summary>
        /// Builds the same nine rows as the other constructor.
        /// InitialiseStylePanel needs hmanager created by one of these first.
        /// </summary>
        public static void initialiseHairAreaManager()
        {
            hmanager = new HairAreaManager();
            hmanager.rows = new ObservableCollection<FUInput>();
            hmanager.rows.Add(new FUInput(8, "1", 750, "Hairline",new int[]{495,255,0,0}));
            hmanager.rows.Add(new FUInput(1, "2", 1000, "Hairline",new int[]{660,340,0,0}));
            hmanager.rows.Add(new FUInput(2, "3", 1600, "Hairline",new int[]{1056,544,0,0}));
            hmanager.rows.Add(new FUInput(5, "4", 1000, "Density",new int[]{0,1000,0,0}));
            hmanager.rows.Add(new FUInput(6, "5a", 600, "Density",new int[]{0,600,0,0}));
            hmanager.rows.Add(new FUInput(7, "5b", 600, "Density",new int[]{0,600,0,0}));
            hmanager.rows.Add(new FUInput(3, "6a", 500, "Density",new int[]{0,500,0,0}));
            hmanager.rows.Add(new FUInput(4, "6b", 500, "Density",new int[]{0,500,0,0}));
            hmanager.rows.Add(new FUInput(9, "7", 750, "Density",new int[]{0,750,0,0}));
        }

        /// <summary>
        /// Loads every style and builds its sectors. It needs hmanager with its nine rows and the
        /// main control's three image controls. UI objects are created and read only inside
        /// Dispatcher.Invoke calls, and the three views of a style are processed in parallel.
        /// </summary>
        public static void InitialiseStylePanel()
        {
            CompleteAreasContour = new Contour[ImagesName.Length][];
            for (int o = 0; o < ImagesName.Length; o++)
            {
                CompleteAreasContour[o] = new Contour[Areanames.Length];
                for (int i = 0; i < Areanames.Length; i++)
                {
                    // A missing or unreadable contour file, such as AreaData\5a.Top, is skipped
                    // and leaves that entry null.
                    try
                    {
                        var path = AreaData + "\\AreaData\\" + Areanames[i] + "." + ImagesName[o];
                        CompleteAreasContour[o][i] = new Contour(ImageControl.ReadFromBinaryFile<List<Point>>(path), new Point(0, 0), 1, 1);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            HairStylesProfile = new Dictionary<int, StyleHair[]>();
            styleNames = new List<String>();

            HairTransplantMainControl.Current.progress.setStatus("[Info :] Loading all hair styles... ");
            // ctrl and styles are created on the UI thread with a blocking Invoke, so both are set
            // before the loop below reads ctrl.
            ImageControl.Current.Dispatcher.Invoke(new Action(() => {
                styles = new List<Grid>();
                ctrl = new ImageControl[]{
                 HairTransplantMainControl.Current.Side,
                 HairTransplantMainControl.Current.Top,
                 HairTransplantMainControl.Current.Back
                };
            }));

            // Each subfolder of HairStyles is one style. Its position in this array becomes its
            // style index in hairsSectors, HairStylesProfile, styleNames and styles.
            var directoryHairStyleNames = Directory.GetDirectories(AreaData + "\\AreaData\\HairStyles");
            hmanager.hairsSectors = new HairsSector[directoryHairStyleNames.Length][][];


            for (int Currentstyle = 0; Currentstyle < directoryHairStyleNames.Length; Currentstyle++)
            {
                //Read files apply length if exist
                var stName = directoryHairStyleNames[Currentstyle].Substring(directoryHairStyleNames[Currentstyle].LastIndexOf('\\') + 1);
                // The style name is the folder name after the last backslash.
                styleNames.Add(stName);
                HairTransplantMainControl.Current.progress.setStatus("[Info :] Loading style " + stName + "...");
                var sty = new StyleHair[ImagesName.Length];
                hmanager.hairsSectors[Currentstyle] = new HairsSector[ImagesName.Length][];
                // Lengths per view. Line j of hairLengthsAreaWise.<view> gives area j's length as
                // its last space-separated token, so "5a 0.1" gives 0.1.
                var lengths = new double[ImagesName.Length][];
                for (int i = 0; i < ImagesName.Length; i++)
                {
                    lengths[i] = new double[Areanames.Length];

                    if (File.Exists(directoryHairStyleNames[Currentstyle] + "\\hairLengthsAreaWise." + ImagesName[i]))
                    {
                        var str = File.ReadAllLines(directoryHairStyleNames[Currentstyle] + "\\hairLengthsAreaWise." + ImagesName[i]);
                        for (int j = 0; j < str.Length; j++)
                        {
                            var tokens = str[j].Split(new char[] { ' ' });
                            // Double.Parse uses the current culture, as does the string
                            // concatenation that writes the default file.
                            lengths[i][j] = Double.Parse(tokens[tokens.Length - 1]);
                        }
                    }
                    else
                    {

                        // Without the file, this view's defaults are written out in the same "name
                        // length" form, so the next load reads them from disk.
                        var temp = new string[Areanames.Length];
                        for (int i1 = 0; i1 < temp.Length; i1++)
                            temp[i1] = Areanames[i1] + " " + defaultHairLength[i][i1];
                        File.WriteAllLines(directoryHairStyleNames[Currentstyle] + "\\hairLengthsAreaWise." + ImagesName[i], temp);
                        lengths[i] = defaultHairLength[i];
                    }
                }

                // Each view's sectors need the control's template image size. This loop reads it
                // on the UI thread, sleeping a second after each read, until the width is
                // positive.
                Parallel.For(0, ImagesName.Length, (i)=>
                {
                    int h=0;
                    int w =0;
                    while(w <=0)
                    {
                        ctrl[i].Dispatcher.Invoke(new Action(() =>
                            {
                                w = (int)ctrl[i].imgTemplate.Width;
                                h = (int)ctrl[i].imgTemplate.Height;
                            })
                        );
                        Thread.Sleep(1000);
                    }

                    
                        try
                        {
                            // The whole style for a view is read from CompleteStyle.<view>. If
                            // that fails, each area is read from its own <area>.<view>Contours
                            // file instead.
                            var styl = new StyleHair(stName, ImageControl.ReadFromBinaryFile<List<Area>>(directoryHairStyleNames[Currentstyle] + "\\CompleteStyle." + ImagesName[i]));
                            sty[i] = styl;

                            HairTransplantMainControl.Current.progress.setProgressBar(20);
                            HairTransplantMainControl.Current.progress.setStatus("[Info :] Loaded style fingerprint for " + ImagesName[i] );
                        }
                        catch (Exception)
                        {
                            try
                            {
                                List<Area> areas = new List<Area>();
                                for (int a = 0; a < Areanames.Length; a++)
                                {
                                    try
                                    {                                        
                                        var path = directoryHairStyleNames[Currentstyle] + "\\" + Areanames[a] + "." + ImagesName[i] + "Contours";
                                        var ar = ImageControl.ReadFromBinaryFile<Area>(path);

                                        areas.Add(ar);
                                        HairTransplantMainControl.Current.progress.setProgressBar(20);
                                    }
                                    catch (Exception)
                                    {
                                        // A failed area file sets a StyleHair built from the name
                                        // and view index. A non-empty list of loaded areas then
                                        // replaces it.
                                        var styl = new StyleHair(stName, i);
                                        sty[i] = styl;
                                    }
                                   
                                }
                                if (areas.Count > 0)
                                {
                                    var styl = new StyleHair(stName, areas);
                                    sty[i] = styl;                                    
                                }

                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Sectors are built in parallel per area, skipping areas without a
                        // completeArea. Each gets the row's FD divided by this view's divider,
                        // plus the polled width and height; area 3 with FD 1600 gets 800 in Side
                        // and 1600 in Top and Back.
                        hmanager.hairsSectors[Currentstyle][i] = new HairsSector[Areanames.Length];
                        if (sty[i] != null)
                            Parallel.For(0, sty[i].Count, (areaNo)=>
                            {
                                int imp = (int)(hmanager.rows[areaNo].FD / divider[i]);
                                if (areaNo < sty[i].Count)
                                    if (sty[i][areaNo] != null)
                                        if (sty[i][areaNo].completeArea != null)
                                            hmanager.hairsSectors[Currentstyle][i][areaNo] = new HairsSector(sty[i][areaNo], i, areaNo, imp, w, h, false);
                                HairTransplantMainControl.Current.progress.setStatus("[Info :] Rendered area "+Areanames[areaNo]+" for "+ImagesName[i] );
                                HairTransplantMainControl.Current.progress.setProgressBar(20);
                            });
                });
                // The style is stored even when some views have no StyleHair.
                HairStylesProfile.Add(Currentstyle, sty);

                // The list entry is a two-column Grid with the style folder's Logo.png, at most
                // 100 wide, beside the style name in bold.
                ImageControl.Current.Dispatcher.Invoke(new Action(() => {
                    var sp = new Grid();
                    sp.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    sp.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    sp.Background = Brushes.Transparent;

                    var img = new System.Windows.Controls.Image();
                    img.VerticalAlignment = VerticalAlignment.Stretch;
                    img.HorizontalAlignment = HorizontalAlignment.Stretch;
                    img.Source = new BitmapImage(new Uri(directoryHairStyleNames[Currentstyle] + "\\Logo.png"));
                    img.MaxWidth = 100;
                    Grid.SetColumn(img, 0);
                    TextBlock tbox = new TextBlock();
                    tbox.VerticalAlignment = VerticalAlignment.Center;
                    tbox.HorizontalAlignment = HorizontalAlignment.Left;
                    tbox.Text = " " + stName;
                    tbox.FontSize = 15;
                    tbox.FontWeight = FontWeights.UltraBold;
                    tbox.Background = Brushes.Transparent;
                    tbox.TextWrapping = TextWrapping.WrapWithOverflow;
                    Grid.SetColumn(tbox, 1);
                    sp.Children.Add(img);
                    sp.Children.Add(tbox);
                    styles.Add(sp);
                }));
            }

            // Style 0 becomes the working style and the names are bound to the style selector.
            // With no style folders, regions keeps its earlier value.
            if (HairStylesProfile.Count > 0)
            {
                regions = HairStylesProfile[0];
                HairTransplantMainControl.Current.Dispatcher.Invoke(new Action(() =>
                {
                    HairTransplantMainControl.Current.tbCreateStyles.tbName.ItemsSource = styleNames;
                }));
            }
            HairTransplantMainControl.Current.progress.setStatus("[Info :] Finalising Rendering areas... This may take few minutes....");
        }

        /// <summary>
        /// Only switches the index and regions, since hairsSectors and holders are built for every
        /// style. An index with no loaded style throws from the dictionary.
        /// </summary>
        public void ChangeStyle(int newStyleIndex)
        {
            CurrentStyleIndex = newStyleIndex;
            regions = HairStylesProfile[newStyleIndex];
        }

        /// <summary>
        /// Sets area areaIndex to value grafts in every image, scaled by divider for each image. The
        /// work is queued on each control's dispatcher, so it runs after this method returns.
        /// </summary>
        public void ChangeHairUnit(int areaIndex,int value)
        {
            // The progress screen is shown only once the app has fully loaded; the status text is
            // set either way.
            if(HairTransplantMainControl.Current.loadedAppCompletely)HairTransplantMainControl.Current.progress.ShowScreen(true);
            HairTransplantMainControl.Current.progress.setStatus("[Info :] Changing hair unit... please wait...");
            if (hairsSectors != null)
            {
                
                // Lowered again as soon as all views are queued, before the queued work runs.
                isChangeHairUnit = true;
                for (int j = 0; j < ImagesName.Length; j++)
                {
                    int i = j;
                    ctrl[i].Dispatcher.BeginInvoke(new Action<int>((I) => {
                        if (hairsSectors[CurrentStyleIndex][I] != null)
                        if (areaIndex < hairsSectors[CurrentStyleIndex][I].Length && hairsSectors[CurrentStyleIndex][I][areaIndex] != null)
                        {
                            // value 1000 gives 500 in Side and 1000 in Top and Back, truncated.
                            hairsSectors[CurrentStyleIndex][I][areaIndex].changeTotalHairCountTo((int)(value / divider[I]));
                        }
                        ctrl[I].UpdateLayout();
                    }), new object[] { i });
                }
                isChangeHairUnit = false;
            }
           
                // The progress screen is closed right after queuing, so it does not wait for the
                // sectors to update.
                if(HairTransplantMainControl.Current.loadedAppCompletely) HairTransplantMainControl.Current.progress.CloseScreen();
            
        }

        /// <summary>
        /// Moves the first shape point of every hair wider than 1 in contour contourNo of area
        /// areaIndex on image i. Any error is ignored.
        /// </summary>
        public void ChangeHairCurviness1(int i, int areaIndex,int contourNo, Point value)
        {
            if (hairsSectors != null)
                if (!isChangeHairCurviness1)
                    ctrl[i].Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (hairsSectors[CurrentStyleIndex][i] != null)
                                if (areaIndex < hairsSectors[CurrentStyleIndex][i].Length && hairsSectors[CurrentStyleIndex][i][areaIndex] != null)
                                {
                                    // Hairs come from contour contourNo of the area in the current
                                    // StyleHair; the sector check above only confirms that the
                                    // area was rendered.
                                    var list = HairStylesProfile[CurrentStyleIndex][i][areaIndex][contourNo].hairs;
                                    for (int j = 0; j < list.Count; j++)
                                    {
                                        if (list[j].currentSize.Width > 1)
                                            list[j].SetPositionP1(value);
                                    }                                
                                    ctrl[i].UpdateLayout();
                                }
                        }
                        catch (Exception)
                        {
                        }
                        isChangeHairCurviness1 = false;
                    }), new object[] { });
        }

        /// <summary>
        /// Same as ChangeHairCurviness1 but moves the second shape point, with the same width
        /// filter, guard flag and ignored errors.
        /// </summary>
        public void ChangeHairCurviness2(int i, int areaIndex,int contourNo, Point value)
        {
            if (hairsSectors != null)
                if (!isChangeHairCurviness2)
                    ctrl[i].Dispatcher.BeginInvoke(new Action(() =>
                   {
                       try
                       {
                           if (hairsSectors[CurrentStyleIndex][i] != null)
                               if (areaIndex < hairsSectors[CurrentStyleIndex][i].Length && hairsSectors[CurrentStyleIndex][i][areaIndex] != null)
                               {
                                   var list = HairStylesProfile[CurrentStyleIndex][i][areaIndex][contourNo].hairs;
                                   for (int j = 0; j < list.Count; j++)
                                   {
                                       if (list[j].currentSize.Width > 1)
                                           list[j].SetPositionP2(value);
                                   }
                                   
                                   ctrl[i].UpdateLayout();
                               }
                       }
                       catch (Exception)
                       {
                       }
                       isChangeHairCurviness2 = false;
                   }), new object[] { });
        }

        /// <summary>
        /// Same as ChangeHairCurviness1 but moves the third shape point through SetPositionP3.
        /// </summary>
        public void ChangeHairCurviness3(int i, int areaIndex,int contourNo, Point value)
        {
            if (hairsSectors != null)
                if (!isChangeHairCurviness3)
                    ctrl[i].Dispatcher.BeginInvoke(new Action(() =>
                   {
                       try
                       {
                           if (hairsSectors[CurrentStyleIndex][i] != null)
                               if (areaIndex < hairsSectors[CurrentStyleIndex][i].Length && hairsSectors[CurrentStyleIndex][i][areaIndex] != null)
                               {
                                   var list = HairStylesProfile[CurrentStyleIndex][i][areaIndex][contourNo].hairs;
                                   for (int j = 0; j < list.Count; j++)
                                   {
                                       if (list[j].currentSize.Width > 1)
                                           list[j].SetPositionP3(value);
                                   }
                                 
                                   ctrl[i].UpdateLayout();
                               }
                       }
                       catch (Exception)
                       {
                       }
                       isChangeHairCurviness3 = false;
                   }), new object[] { });
        }

        /// <summary>
        /// Changes the length of area areaIndex by value in every view of the current style, queued
        /// on each view's dispatcher. The status text formats value with "#.00", so 0.5 shows as
        /// ".50".
        /// </summary>
        public void ChangeHairLengthBy(int areaIndex,double value)
        {
            // Here the screen is shown whenever sectors exist, even before the app has fully
            // loaded, but it is closed only after loading.
            if (hairsSectors != null) HairTransplantMainControl.Current.progress.ShowScreen(true);
            HairTransplantMainControl.Current.progress.setStatus("[Info :] Changing hair length by " + value.ToString("#.00") + " units");
            if (hairsSectors != null)
            {
                if (!isHairLengthChangeRunning)
                {
                    isHairLengthChangeRunning = true;

                    for (int j = 0; j < ImagesName.Length; j++)
                    {
                        int i = j;
                        ctrl[i].Dispatcher.BeginInvoke(new Action<int,int>((I,AreaIndex) =>
                        {
                            if (hairsSectors[CurrentStyleIndex][I] != null)
                            if (areaIndex < hairsSectors[CurrentStyleIndex][I].Length && hairsSectors[CurrentStyleIndex][I][AreaIndex] != null)
                            {
                                hairsSectors[CurrentStyleIndex][I][AreaIndex].ChangeHairLengthBy(value);
                            }
                            ctrl[I].UpdateLayout();
                            // The action for the last view restores the arrow cursor and closes
                            // the progress screen once the app has fully loaded.
                            if (I == ImagesName.Length - 1)
                            {
                                if(HairTransplantMainControl.Current.loadedAppCompletely)
                                   ctrl[0].Dispatcher.Invoke<Cursor>(new Func<Cursor>(() =>
                                       {
                                           Cursor preCursor = Cursors.Arrow;
                                           Mouse.OverrideCursor = preCursor;
                                           return preCursor;
                                       }
                                       ));
                                if(HairTransplantMainControl.Current.loadedAppCompletely)
                                {       
                                    HairTransplantMainControl.Current.progress.CloseScreen();
                                }
                            }
                        }), new object[] { i , areaIndex});

                    }
                    // The screen is also closed and the flag cleared straight after queuing,
                    // before the queued changes run.
                    if(HairTransplantMainControl.Current.loadedAppCompletely) HairTransplantMainControl.Current.progress.CloseScreen();
                    isHairLengthChangeRunning = false;
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread for area areaIndex in every image of the
        /// current style.
        /// </summary>
        public void Reset(int areaIndex)
        {
            if (hairsSectors != null)
            {
                for (int i = 0; i < ImagesName.Length; i++)
                {
                    if (hairsSectors[CurrentStyleIndex][i] != null)
                    if (areaIndex < hairsSectors[CurrentStyleIndex][i].Length && hairsSectors[CurrentStyleIndex][i][areaIndex] != null)
                    {
                        hairsSectors[CurrentStyleIndex][i][areaIndex].Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Applies colour c to every sector of every loaded style, not just the current one, so
        /// switching styles keeps the colour. A background task queues one action per style and
        /// view. Each sector changed advances the progress bar by 5, and the last view of each
        /// style restores the cursor and closes the screen.
        /// </summary>
        public void ChangeHairColor(Color c)
        {
            if(HairTransplantMainControl.Current.loadedAppCompletely) HairTransplantMainControl.Current.progress.ShowScreen(true);
            HairTransplantMainControl.Current.progress.setStatus("[Info :] Generating hair colors... please wait...");
            if (hairsSectors != null)
            {
                if (!isColorChangeRunning)
                {
                    isColorChangeRunning = true;
                    var tempTask = new Task(new Action(() =>
                    {

                        for (int k = 0; k < HairStylesProfile.Count; k++)
                        {
                            for (int j = 0; j < ImagesName.Length; j++)
                            {
                                int i = j;
                                ctrl[j].Dispatcher.BeginInvoke(new Action<int, int>((K, I) =>
                                {
                                    if (hairsSectors[K][I] != null)
                                    {
                                        for (int jj = 0; jj < hairsSectors[K][I].Length; jj++)
                                            if (hairsSectors[K][I][jj] != null)
                                            {
                                                hairsSectors[K][I][jj].ChangeHairColor(c);
                                                HairTransplantMainControl.Current.progress.setProgressBar(5);
                                            }
                                    }
                                    if (I == ImagesName.Length - 1)
                                    {
                                        if(HairTransplantMainControl.Current.loadedAppCompletely)ctrl[0].Dispatcher.Invoke<Cursor>(new Func<Cursor>(() =>
                                        {
                                            Cursor preCursor = Cursors.Arrow;
                                            Mouse.OverrideCursor = preCursor;
                                            return preCursor;
                                        }
                                        ));
                                        if(HairTransplantMainControl.Current.loadedAppCompletely)HairTransplantMainControl.Current.progress.CloseScreen();
                                    }
                                }), new object[] { k, i });
                            }
                        }
                        isColorChangeRunning = false;
                    }));
                    tempTask.Start();
                }
            }
        }

        private bool isChangeHairThickness = false;

        /// <summary>
        /// Applies thickness to every loaded style through a background task that queues work on
        /// the views' dispatchers. Style 0 is scaled per view. On Top, areas get: 1 ×0.75; 2 and 3
        /// ×0.35, plus a 1.3× call with extra argument 1 for area 2; 4 ×0.55; 5a and 5b ×0.95; 6a
        /// and 6b ×0.8; 7 unscaled. Side gets ×0.75 and Back ×2. Other styles get thickness
        /// unscaled, and 0.5 gives area 4 on Top 0.275.
        /// </summary>
        public void ChangeHairThickness(double thickness)
        {
            if (hairsSectors != null)
            {
                var tempTask = new Task(new Action(() =>
                    {
                        isChangeHairThickness = true;
                        for (int k = 0; k < HairStylesProfile.Count; k++)
                        {
                            for (int j = 0; j < ImagesName.Length; j++)
                            {
                                int i = j;
                                ctrl[i].Dispatcher.BeginInvoke(new Action<int, int>((K, I) =>
                                {
                                    if (hairsSectors[K][I] != null)
                                    {
                                        for (int areaIndex = 0; areaIndex < hairsSectors[K][I].Length; areaIndex++)
                                            if (hairsSectors[K][I][areaIndex] != null)
                                            {
                                                if (K == 0)
                                                {
                                                    if (I == 1)
                                                    {
                                                        if (areaIndex == 0)
                                                            hairsSectors[K][I][areaIndex].ChangeHairThickness(0.75 * thickness);
                                                        else if (areaIndex >= 1 && areaIndex <= 2)
                                                        {
                                                            hairsSectors[K][I][areaIndex].ChangeHairThickness(0.35 * thickness);
                                                            if (areaIndex == 1 || areaIndex == 0)
                                                                hairsSectors[K][I][areaIndex].ChangeHairThickness(1.3 * thickness, 1);
                                                        }
                                                        else if (areaIndex == 3)
                                                            hairsSectors[K][I][areaIndex].ChangeHairThickness(0.55 * thickness);
                                                        else if (areaIndex == 4 || areaIndex == 5)
                                                            hairsSectors[K][I][areaIndex].ChangeHairThickness(0.95 * thickness);
                                                        else if (areaIndex == 6 || areaIndex == 7)
                                                            hairsSectors[K][I][areaIndex].ChangeHairThickness(0.8 * thickness);
                                                        else
                                                            hairsSectors[K][I][areaIndex].ChangeHairThickness(thickness); 
                                                    }
                                                    else if (I == 0)
                                                    {
                                                        hairsSectors[K][I][areaIndex].ChangeHairThickness(0.75 * thickness); 
                                                    }
                                                    else
                                                        hairsSectors[K][I][areaIndex].ChangeHairThickness(2 * thickness);
                                                }
                                                else
                                                    hairsSectors[K][I][areaIndex].ChangeHairThickness(thickness);
                                            }
                                    }
                                    if (I == ImagesName.Length - 1)
                                    {
                                        if (HairTransplantMainControl.Current.loadedAppCompletely) ctrl[0].Dispatcher.Invoke<Cursor>(new Func<Cursor>(() =>
                                        {
                                            Cursor preCursor = Cursors.Arrow;
                                            Mouse.OverrideCursor = preCursor;
                                            return preCursor;
                                        }
                                        ));
                                        if(HairTransplantMainControl.Current.loadedAppCompletely)HairTransplantMainControl.Current.progress.CloseScreen();
                                    }
                                }), new object[] { k, i }); HairTransplantMainControl.Current.progress.setProgressBar(10); 
                            }
                        }
                        isChangeHairThickness = false;
                    }));
                tempTask.Start();
            }
        }

        /// <summary>
        /// Canvases per [style][view], one per division. Canvas i holds division i of every
        /// sector's sample lists, so showing the first n canvases shows n divisions.
        /// </summary>
        private List<Canvas>[][] holders;

        /// <summary>
        /// Builds the canvases for every style and view and fills them with the sectors' hair
        /// paths. It needs InitialiseStylePanel to have run and touches controls directly, so it
        /// must run on their thread. It ends by queuing black colour and thickness 0.5.
        /// </summary>
        public void AddandCreatePanels()
        {
            Random rnd = new Random();
            holders = new List<Canvas>[styleNames.Count][];

            for (int k = 0; k < styleNames.Count; k++)
            {
                holders[k] = new List<Canvas>[ImagesName.Length];
                for (int j = 0; j < holders[k].Length; j++)
                {
                    holders[k][j] = new List<Canvas>();
                    // Each canvas covers cbSimulate at z index 30 and starts hidden, so
                    // ChangeAllHairsVisibility decides what shows.
                    var tempCanvases = new Canvas[HairsSector.NoDivisions];
                    for (int i = 0; i < HairsSector.NoDivisions; i++)
                    {
                        tempCanvases[i] = new Canvas();
                        tempCanvases[i].Width = ctrl[j].cbSimulate.Width;
                        tempCanvases[i].Height = ctrl[j].cbSimulate.Height;
                        tempCanvases[i].Background = Brushes.Transparent;

                        Canvas.SetLeft(tempCanvases[i], 0);
                        Canvas.SetTop(tempCanvases[i], 0);
                        Panel.SetZIndex(tempCanvases[i], 30);

                        ctrl[j].cbSimulate.Children.Add(tempCanvases[i]);
                        tempCanvases[i].Visibility = Visibility.Hidden;
                    }
                    holders[k][j].AddRange(tempCanvases);
                    // For division i, sample i of every list in every sector is made visible and
                    // placed on canvas i with a random z index from 0 to 49. Lists shorter than
                    // i+1 add nothing to that canvas.
                    for (int i = 0; i < HairsSector.NoDivisions; i++)
                    {
                        for (int m = 0; m < hmanager.hairsSectors[k][j].Length; m++)
                            if (hmanager.hairsSectors[k][j][m] != null)
                                for (int l = 0; l < hmanager.hairsSectors[k][j][m].samples.Length; l++)
                                {
                                    if (i < hmanager.hairsSectors[k][j][m].samples[l].Count)
                                    {
                                        hmanager.hairsSectors[k][j][m].samples[l][i].pathFigure.Visibility = Visibility.Visible;
                                        holders[k][j][i].Children.Add(hmanager.hairsSectors[k][j][m].samples[l][i].pathFigure);
                                        Panel.SetZIndex(hmanager.hairsSectors[k][j][m].samples[l][i].pathFigure, rnd.Next(50));
                                    }
                                   
                                }

                    }
                }
            }
            ChangeHairColor(Color.FromArgb(255, 0, 0, 0));
            ChangeHairThickness(0.5);
        }

        /// <summary>
        /// Shows canvases 0 to level-1 of each view for the current style and hides the rest; level
        /// 3 shows three divisions and level 0 hides all. A level above the canvas count throws,
        /// and AddandCreatePanels must have run first.
        /// </summary>
        public void ChangeAllHairsVisibility(int level)
        {
            for (int j = 0; j < ImagesName.Length; j++)
            {
                for (int i = 0; i < level; i++)
                {
                    holders[CurrentStyleIndex][j][i].Visibility = Visibility.Visible;
                    holders[CurrentStyleIndex][j][i].UpdateLayout();
                }
                for (int i = level; i < holders[CurrentStyleIndex][j].Count; i++)
                {

                    holders[CurrentStyleIndex][j][i].Visibility = Visibility.Hidden;
                    holders[CurrentStyleIndex][j][i].UpdateLayout();
                }
                ctrl[j].UpdateLayout();
            }
        }
    }
}
