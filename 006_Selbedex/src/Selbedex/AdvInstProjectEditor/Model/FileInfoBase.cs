/*
 * Holds four strings that record where a file comes from: a project id, a project output group, a
 * project name and a source path. Each is a read/write property over a private field.
 */
namespace Selbedex.AdvInstProjectEditor.Model
{
    public class FileInfoBase
    {
        private string mProjectName;
        public string ProjectName
        {
            get { return mProjectName; }
            set { mProjectName = value; }
        }

        private string mProjectOutputGroup;
        public string ProjectOutputGroup
        {
            get { return mProjectOutputGroup; }
            set { mProjectOutputGroup = value; }
        }
        private string mSrcPath;
        public string SourcePath { get { return mSrcPath; } set { mSrcPath = value; } }

        private string mProjectId;
        public string ProjectId { get { return mProjectId; } set { mProjectId = value; } }

        public FileInfoBase(string aProjId = "", string aOutputGroup = "", string aProjName = "",
            string aSrcPath = "")
        {
            // Every argument defaults to an empty string, so a call with no arguments leaves all
            // four properties empty rather than null.
            mProjectId = aProjId;
            mProjectOutputGroup = aOutputGroup;
            mProjectName = aProjName;
            mSrcPath = aSrcPath;
        }

    }
}
