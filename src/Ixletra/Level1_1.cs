/*
 * Level script that adds nothing to LevelBase and only calls its empty Start.
 */
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class Level1_1 : LevelBase
    {
        public void Start()
        {
            base.Start();
        }
    }
}
