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

        /// <summary>
        /// The layout must match Serialize: title, text, IndexInDeck, then one byte for
        /// ShouldDiscard.
        /// </summary>
        public static System.Object Deserialize(byte[] data)
        {
            QuestionCard temp = ScriptableObject.CreateInstance<QuestionCard>();

            int location = 0;
            int titleCount = BitConverter.ToInt32(data, location);
            location += 4;
            temp.Title = GetStringFromBytes(titleCount, data, ref location);

            int textCount = BitConverter.ToInt32(data, location);
            location += 4;
            temp.MainText = GetStringFromBytes(textCount, data, ref location);

            temp.IndexInDeck = BitConverter.ToInt32(data, location);
            location += 4;

            temp.ShouldDiscard = BitConverter.ToBoolean(data, location);
            location += 1;
            return temp;
        }


        /// <summary>
        /// Example: title "Q" with empty text gives 4+2+4+4+1 = 15 bytes.
        /// </summary>
        public static byte[] Serialize(System.Object customType)
        {
            var ms = new List<byte>();
            var temp = (QuestionCard)customType;
            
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
            ms.AddRange(BitConverter.GetBytes(temp.ShouldDiscard));

            return ms.ToArray();
        }

        /// <summary>
        /// Same length check as the other card types: a negative length or one that runs past the
        /// data throws.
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
