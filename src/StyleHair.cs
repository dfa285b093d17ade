/*
 * A named, serializable list of hair areas with a canvas transform. A style can instead point to
 * another style by name, and then only that name and the transform are saved. Styles are built
 * from a parent style, from a given area list, or from the complete area contours of one picture.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;

namespace WpfHairStudio
{
    [Serializable]
    public class StyleHair : List<Area>
    {
        public string name;
        public Matrix CanvasTransform;

        #region Multiple Style Usage
        /// <summary>
        /// True exactly when a reference name is set; the plain constructors leave it null.
        /// </summary>
        public bool IsReferencingStyle => ReferenceStyleName != null;
        public string ReferenceStyleName = null;
        #endregion

        public StyleHair(){ }
        /// <summary>
        /// Copies the parent's areas, records the reference name, which defaults to "Left
        /// Partition", and starts with an identity transform.
        /// </summary>
        public StyleHair(string name, StyleHair parentStyle, string ReferenceStyleName = "Left Partition")
        {
            this.name = name;
            this.ReferenceStyleName = ReferenceStyleName;
            AddRange(parentStyle);
            CanvasTransform = new Matrix();
        }
        public StyleHair(string name, List<Area> areas)
        {
            this.name = name;
            AddRange(areas);
        }
        /// <summary>
        /// Builds one Area per entry in Areanames, so CompleteAreasContour[PicNo] needs at least
        /// that many contours.
        /// </summary>
        public StyleHair(string name, int PicNo)
        {
            this.name = name;
            for(int i=0;i< HairAreaManager.Areanames.Length; i++)
                Add(new Area(HairAreaManager.Areanames[i], HairAreaManager.CompleteAreasContour[PicNo][i]));
        }

        public void SaveCompleteToBinaryFormat(string Filename)
        {
            // A referencing style is written as a new, empty list carrying only its name,
            // reference and transform, so its areas are not in the file.
            if(ReferenceStyleName != null)
            {
                StyleHair toSave = new StyleHair()
                {
                    name = this.name,
                    ReferenceStyleName = this.ReferenceStyleName,
                    CanvasTransform = this.CanvasTransform
                };
                ImageControl.WriteToBinaryFile<StyleHair>(Filename, toSave, false);
                MessageBox.Show("Successfully saved the style to " + Filename);
            }
            else
            {
                try
                {
                    ImageControl.WriteToBinaryFile<StyleHair>(Filename, this, false);
                    MessageBox.Show("Successfully saved the style to " + Filename);
                }
                catch (Exception ex2)
                {
                    // Only the full-save path reports write failures in a message box.
                    MessageBox.Show("[Error :] saving file " + ex2.Message);
                }
            }
        }
    }
}
