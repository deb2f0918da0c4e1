/*
 * Writes a background card to a flat byte array and reads it back, so the card can be sent as one
 * value. Serialize and Deserialize must agree on the layout: the title length as a 32-bit int
 * followed by two bytes per char, then the main text the same way, then the deck index as an int.
 * After that come the trait count and each trait as its length and chars. The sprite is not
 * written, so a card read back has none.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace AlvoVio.Turing
{
    [Serializable]
    [CreateAssetMenu(fileName = "newBackgroundCard", menuName = "AlvoVio/Turing/BackgroundCard")]
    public class BackgroundCard : CardBase
    {
        public string[] BackgroundTraits;

        public static System.Object Deserialize(byte[] data)
        {
            BackgroundCard card = ScriptableObject.CreateInstance<BackgroundCard>();
            int location = 0;
            int titleCount = BitConverter.ToInt32(data, location);
            location += 4;
            card.Title = GetStringFromBytes(titleCount, data, ref location);

            int textCount = BitConverter.ToInt32(data, location);
            location += 4;
            card.MainText = GetStringFromBytes(textCount, data, ref location);

            card.IndexInDeck = BitConverter.ToInt32(data, location);
            location += 4;

            int traitCount = BitConverter.ToInt32(data, location);
            location += 4;
            // Each trait needs at least its 4-byte length, so a count above the remaining bytes
            // divided by four is rejected before the array is made; e.g. 20 bytes left allow up to
            // 5 traits.
            if (traitCount < 0 || traitCount > (data.Length - location) / 4)
            {
                throw new ArgumentOutOfRangeException(nameof(data));
            }
            card.BackgroundTraits = new string[traitCount];
            for(int i = 0; i < traitCount; i++)
            {
                int traitStringCount = BitConverter.ToInt32(data, location);
                location += 4;
                card.BackgroundTraits[i] = GetStringFromBytes(traitStringCount, data, ref location);
            }
            return card;
        }


        public static byte[] Serialize(System.Object customType)
        {
            var bytes = new List<byte>();
            var card = (BackgroundCard)customType;
            
            // Lengths count chars, not bytes, and each char is written as BitConverter's two bytes
            // in the machine's byte order.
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
            
            bytes.AddRange(BitConverter.GetBytes(card.BackgroundTraits.Length));
            for(int i = 0; i < card.BackgroundTraits.Length; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(card.BackgroundTraits[i].Length));
                for(int j = 0; j < card.BackgroundTraits[i].Length; j++)
                {
                    bytes.AddRange(BitConverter.GetBytes(card.BackgroundTraits[i][j]));
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Reads length chars, two bytes each, starting at location and leaves location just past
        /// them. A negative length, or one above half the remaining bytes, throws; e.g. 7 bytes
        /// left allow 3 chars.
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
