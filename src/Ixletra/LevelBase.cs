/*
 * Base class for level scripts. Its Start is empty and is called by subclasses that declare their
 * own Start.
 */
using Cinemachine;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class LevelBase : MonoBehaviour
    {

        protected void Start()
        {

        }
    }
}
