/*
 * Level script whose Start hides LevelBase.Start and only calls it, adding nothing.
 */
using Cinemachine;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class Level_4_B : LevelBase
    {
        public new void Start()
        {
            base.Start();
        }
    }
}
