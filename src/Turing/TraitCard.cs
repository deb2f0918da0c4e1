/*
 * Turns a trait card into bytes and back so it can be sent as one value. The layout is the title
 * and main text, each as a 32-bit length followed by two bytes per char. Then come the deck index
 * as an int, the AI flag as one byte and the category as its int value. Serialize and Deserialize
 * walk these fields in the same order, and any change must keep that order.
 */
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

        public static System.Object Deserialize(byte[] data)
        {
            TraitCard card = ScriptableObject.CreateInstance<TraitCard>();

            int location = 0;
            int titleCount = BitConverter.ToInt32(data, location);
            location += 4;
            card.Title = GetStringFromBytes(titleCount, data, ref location);

            int textCount = BitConverter.ToInt32(data, location);
            location += 4;
            card.MainText = GetStringFromBytes(textCount, data, ref location);

            card.IndexInDeck = BitConverter.ToInt32(data, location);
            location += 4;

            card.IsAI = BitConverter.ToBoolean(data, location);
            location += 1;

            // Any int can be cast to the enum, so a number with no named member still arrives as
            // that number.
            card.Category = (TraitCategory)BitConverter.ToInt32(data, location);
            location += 4;
            return card;
        }


        public static byte[] Serialize(System.Object customType)
        {
            var bytes = new List<byte>();
            var card = (TraitCard)customType;
            
            bytes.AddRange(BitConverter.GetBytes(card.Title.Length));
            for(int i = 0; i < card.Title.Length; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(card.Title[i]));
            }
            bytes.AddRange(BitConverter.GetBytes(card.MainText.Length));
            for(int i = 0; i < card.MainText.Length; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(card.MainText[i]));
            }
            bytes.AddRange(BitConverter.GetBytes(card.IndexInDeck));
            // GetBytes on a bool yields one byte, matching the single byte Deserialize steps over.
            bytes.AddRange(BitConverter.GetBytes(card.IsAI));
            bytes.AddRange(BitConverter.GetBytes((int)card.Category));

            return bytes.ToArray();
        }

        /// <summary>
        /// A negative length, or one above half the remaining bytes, throws before anything is
        /// read; otherwise location ends just past the last char.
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
