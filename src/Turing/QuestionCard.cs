/*
 * Turns a question card into bytes and back so it can be sent as one value. The layout is the
 * title length as a 32-bit int and its chars at two bytes each, the main text the same way, the
 * deck index as an int, and the discard flag as one byte. Deserialize reads in exactly the order
 * Serialize writes, so a field added to one must be added to the other at the same spot.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace AlvoVio.Turing
{
    [Serializable]
    [CreateAssetMenu(fileName = "newQuestionCard", menuName = "AlvoVio/Turing/QuestionCard")]
    public class QuestionCard : CardBase
    {
        public bool ShouldDiscard;

        public static System.Object Deserialize(byte[] data)
        {
            QuestionCard card = ScriptableObject.CreateInstance<QuestionCard>();

            int location = 0;
            int titleCount = BitConverter.ToInt32(data, location);
            location += 4;
            card.Title = GetStringFromBytes(titleCount, data, ref location);

            int textCount = BitConverter.ToInt32(data, location);
            location += 4;
            card.MainText = GetStringFromBytes(textCount, data, ref location);

            card.IndexInDeck = BitConverter.ToInt32(data, location);
            location += 4;

            // ToBoolean takes a single byte and reads any nonzero value as true; it throws if the
            // array ends before that byte.
            card.ShouldDiscard = BitConverter.ToBoolean(data, location);
            location += 1;
            return card;
        }


        public static byte[] Serialize(System.Object customType)
        {
            var bytes = new List<byte>();
            var card = (QuestionCard)customType;
            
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
            bytes.AddRange(BitConverter.GetBytes(card.ShouldDiscard));

            return bytes.ToArray();
        }

        /// <summary>
        /// Checks the char count against the bytes left at two bytes per char, e.g. 10 bytes allow
        /// up to 5 chars, then moves location past the chars it reads.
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
