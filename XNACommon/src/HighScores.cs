using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace XNACommon
{
    public class HighScore
    {
        public string Name;
        public int Score;
    }

    /// <summary>
    /// Numbered high-score tables, best first, holding one entry per name: a gamer keeps the best
    /// score they posted. Lower scores are better (times) unless a table is marked otherwise.
    /// Loaded from and saved to the storage device that the game selects.
    /// </summary>
    public class XNAHighScores
    {
        const string HIGH_SCORE_FILE_NAME = "HighScores.xml";

        public StorageDevice mDevice;
        public PlayerIndex mActivePlayerIndex;
        public bool mbSafeToAccessDisk;
        public bool[] mbHigherScoreIsBetter;

        string mTitleName;
        List<List<HighScore>> maTables;

        public XNAHighScores(string lTitleName, int lnNumTables)
        {
            mTitleName = lTitleName;
            mbHigherScoreIsBetter = new bool[lnNumTables];
            maTables = new List<List<HighScore>>();
            for (int i = 0; i < lnNumTables; i++)
            {
                maTables.Add(new List<HighScore>());
            }
        }

        public int getNumHighScores(int lnTable)
        {
            return maTables[lnTable].Count;
        }

        /// <summary>
        /// Null past the end of the table.
        /// </summary>
        public HighScore getHighScore(int lnIndex, int lnTable)
        {
            if (lnIndex < 0 || lnIndex >= maTables[lnTable].Count)
            {
                return null;
            }
            return maTables[lnTable][lnIndex];
        }

        /// <summary>
        /// The gamer's rank in the table, from 0, or -1 when they have no entry.
        /// </summary>
        public int GetGlobalPosition(string lGamertag, int lnTable)
        {
            return maTables[lnTable].FindIndex(lScore => lScore.Name == lGamertag);
        }

        public void AddHighScore(string lName, int lnScore, int lnTable)
        {
            List<HighScore> lTable = maTables[lnTable];
            int lnIndex = GetGlobalPosition(lName, lnTable);
            if (lnIndex >= 0)
            {
                if (!isBetter(lnScore, lTable[lnIndex].Score, lnTable))
                {
                    return;
                }
                lTable.RemoveAt(lnIndex);
            }

            HighScore lHighScore = new HighScore();
            lHighScore.Name = lName;
            lHighScore.Score = lnScore;

            // Equal scores keep the earlier entry above the new one.
            int lnInsertAt = 0;
            while (lnInsertAt < lTable.Count && !isBetter(lnScore, lTable[lnInsertAt].Score, lnTable))
            {
                lnInsertAt++;
            }
            lTable.Insert(lnInsertAt, lHighScore);
        }

        private bool isBetter(int lnScore, int lnThan, int lnTable)
        {
            if (mbHigherScoreIsBetter[lnTable])
            {
                return lnScore > lnThan;
            }
            return lnScore < lnThan;
        }

        /// <summary>
        /// Reads the tables back; nothing happens until a device is chosen, and a title with no
        /// saved tables keeps the ones in memory.
        /// </summary>
        public void requestLoad()
        {
            if (!mbSafeToAccessDisk || mDevice == null)
            {
                return;
            }

            using (StorageContainer lContainer = mDevice.OpenContainer(mTitleName))
            {
                string lFileName = Path.Combine(lContainer.Path, HIGH_SCORE_FILE_NAME);
                if (!File.Exists(lFileName))
                {
                    return;
                }

                using (FileStream lFile = File.OpenRead(lFileName))
                {
                    XmlSerializer lSerializer = new XmlSerializer(typeof(List<List<HighScore>>));
                    List<List<HighScore>> laTables = (List<List<HighScore>>)lSerializer.Deserialize(lFile);
                    for (int i = 0; i < laTables.Count && i < maTables.Count; i++)
                    {
                        maTables[i] = laTables[i];
                    }
                }
            }
        }

        public void requestSave()
        {
            if (!mbSafeToAccessDisk || mDevice == null)
            {
                return;
            }

            using (StorageContainer lContainer = mDevice.OpenContainer(mTitleName))
            {
                using (FileStream lFile = File.Open(Path.Combine(lContainer.Path, HIGH_SCORE_FILE_NAME), FileMode.Create))
                {
                    XmlSerializer lSerializer = new XmlSerializer(typeof(List<List<HighScore>>));
                    lSerializer.Serialize(lFile, maTables);
                }
            }
        }
    }
}
