/*
 * Holds the data of one build in an .aip file. The build name is fixed when the object is created.
 * The application folder and shortcut folder are editable strings, and two lists hold the OS and
 * software launch conditions.
 */
using System;
using System.Collections.Generic;

namespace Selbedex.AdvInstProjectEditor.Model
{
    public class AIPBuildData : AIPBaseData
    {
        /// <summary>
        /// Set only by the constructor, since the property has no setter.
        /// </summary>
        private string mBuildName;
        public string BuildName
        {
            get
            {
                return mBuildName;
            }
        }


        /// <summary>
        /// Starts as "" so a build with no folder read yet returns an empty string, not null.
        /// </summary>
        private string mAppDir = "";        
        public string AppDir
        {
            get
            {
                return mAppDir;
            }
            set
            {
                mAppDir = value;               
            }
        }

        private String mShortcutDir = "";
        public String ShortcutDir
        {
            get
            {
                return mShortcutDir;
            }
            set
            {
                mShortcutDir = value;
                
            }
        }

        #region Launch Conditions's Properties

        public List<String> OSLaunchConditions { get; set; }

        public List<String> SoftLaunchConditions { get; set; }

        #endregion

        /// <summary>
        /// Both launch condition lists are created here, so they start empty and non-null unless a
        /// caller replaces them through their public setters.
        /// </summary>
        internal AIPBuildData(string aAipFile, string aBuildName)
            : base(aAipFile)
        {
            // initialize launch conditions lists
            this.OSLaunchConditions = new List<string>();
            this.SoftLaunchConditions = new List<string>();

            mBuildName = aBuildName;
        }
    }
}
