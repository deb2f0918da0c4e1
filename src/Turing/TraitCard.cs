using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace AlvoVio.Turing
{
    [Serializable]
    [CreateAssetMenu(fileName = "newTraitCard", menuName = "AlvoVio/Turing/TraitCard")]
    public class TraitCard : CardBase
    {
        public bool IsAI;
        public TraitCategory Category;

        /// <summary>
        /// The layout must match Serialize: title, text, IndexInDeck, one byte for IsAI, then
        /// Category as a 4-byte int.
        /// </summary>
        public static System.Object Deserialize(byte[] data)
        {
            TraitCard temp = ScriptableObject.CreateInstance<TraitCard>();

            int location = 0;
            int titleCount = BitConverter.ToInt32(data, location);
            location += 4;
            temp.Title = GetStringFromBytes(titleCount, data, ref location);

            int textCount = BitConverter.ToInt32(data, location);
            location += 4;
            temp.MainText = GetStringFromBytes(textCount, data, ref location);

            temp.IndexInDeck = BitConverter.ToInt32(data, location);
            location += 4;

            temp.IsAI = BitConverter.ToBoolean(data, location);
            location += 1;

            temp.Category = (TraitCategory)BitConverter.ToInt32(data, location);
            location += 4;
            return temp;
        }


        /// <summary>
        /// The Category enum is written as its int value, so renumbering TraitCategory changes what
        /// a received card means.
        /// </summary>
        public static byte[] Serialize(System.Object customType)
        {
            var ms = new List<byte>();
            var temp = (TraitCard)customType;
            
            ms.AddRange(BitConverter.GetBytes(temp.Title.Length));
            for(int i = 0; i < temp.Title.Length; i++)
            {
                ms.AddRange(BitConverter.GetBytes(temp.Title[i]));
            }
            ms.AddRange(BitConverter.GetBytes(temp.MainText.Length));
            for(int i = 0; i < temp.MainText.Length; i++)
            {
                ms.AddRange(BitConverter.GetBytes(temp.MainText[i]));
            }
            ms.AddRange(BitConverter.GetBytes(temp.IndexInDeck));
            ms.AddRange(BitConverter.GetBytes(temp.IsAI));
            ms.AddRange(BitConverter.GetBytes((int)temp.Category));

            return ms.ToArray();
        }

        /// <summary>
        /// The length is in chars at 2 bytes each, checked against the bytes that remain.
        /// </summary>
        private static string GetStringFromBytes(int length, byte[] data, ref int location)
        {
            if (length < 0 || length > (data.Length - location) / 2)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            var res = new char[length];
            for(int i = 0; i < length; i++)
            {
                res[i] = BitConverter.ToChar(data, location);
                location += 2;
            }
            return new string(res);
            
        }
    }
}
