/*
 * Holds a flat table of precomputed paths together with the four sizes used to index it. The table
 * is filled from JSON either all at once in the constructor or spread across frames by the
 * LoadJson coroutine. IsLoaded stays false until every entry and all four sizes have been read, so
 * readers check it before indexing.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    [Serializable]
    public class AllPaths
    {
        /// <summary>
        /// Entry order is the flat index from PathGenerator.IndexFormula built from XMax, YMax,
        /// DirMax and CoinMax, so these sizes must match the data they were saved with.
        /// </summary>
        public List<PathEntry> Paths = new List<PathEntry>();
        public int XMax;
        public int YMax;
        public int DirMax;
        public int CoinMax;
        /// <summary>
        /// As a property it is not written by JsonUtility, so a saved file carries no loaded flag.
        /// </summary>
        public bool IsLoaded { get; set; }

        public AllPaths() 
        {
            IsLoaded = false;
        }

        public AllPaths(string value)
        {
            IsLoaded = false;

            var json = JSON.Parse(value);
            var pathArray = json["Paths"].AsArray;

            Paths = new List<PathEntry>(pathArray.Count);

            for (int i = 0; i < pathArray.Count; i++)
            {
                Paths.Add(new PathEntry(pathArray[i].AsObject));
            }
            Debug.Log(pathArray.Count);

            XMax = json["XMax"].AsInt;
            YMax = json["YMax"].AsInt;
            DirMax = json["DirMax"].AsInt;
            CoinMax = json["CoinMax"].AsInt;
            IsLoaded = true;
        }

        public IEnumerator LoadJson(string value)
        {
            float startTime = Time.time * 1000;
            IsLoaded = false;

            var json = JSON.Parse(value);
            var pathArray = json["Paths"].AsArray;
            Paths = new List<PathEntry>(pathArray.Count);

            int counter = 0;
            for (int i = 0; i < pathArray.Count; i++)
            {
                Paths.Add(new PathEntry(pathArray[i].AsObject));

                // Pauses until end of frame after entries 0, 100, 200 and so on, so each slice
                // parses about 100 entries; the four sizes are set only after the last slice.
                if (i % 100 == 0)
                {
                    yield return new WaitForEndOfFrame();
                }
                counter++;
            }

            Debug.Log($"Finished loading {counter} paths in {(int)(Time.time * 1000 - startTime)}ms");

            XMax = json["XMax"].AsInt;
            YMax = json["YMax"].AsInt;
            DirMax = json["DirMax"].AsInt;
            CoinMax = json["CoinMax"].AsInt;

            IsLoaded = true;
        }
    }
}
