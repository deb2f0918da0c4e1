/*
 * A card data asset holding movement, direction, rotation, visuals and owner, plus a fixed 20-byte
 * binary form. Serialize writes MoveAmount, Direction, Rotation, ID and PlayerID as five 32-bit
 * integers, and Deserialize reads them back in that order into a new instance. CardDeckContainer
 * pairs a card with a count.
 */
using System.Collections.Generic;
using UnityEngine;
namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Class containing the card data
    /// This has a scriptable object attribute so it can be used as an asset
    /// </summary>
    [CreateAssetMenu(fileName = "New Card", menuName = "AlvoVio/QuirkyCircuits/Card")]
    public class Card : ScriptableObject
    {
        public int MoveAmount;
        public Direction Direction;
        public Rotation Rotation;

        public GameObject Card3DPrefab;
        public GameObject Card3DBacksidePrefab;

        public Sprite[] UIImage;
        public Sprite[] BackUIImage;

        public int PlayerID;

        [HideInInspector]
        public int ID;

        public static byte[] Serialize(System.Object customType)
        {
            // A non-Card argument throws InvalidCastException.
            var c = (Card)customType;
            var result = new List<byte>();

            // BitConverter uses the machine's byte order both when writing and when reading.
            result.AddRange(System.BitConverter.GetBytes(c.MoveAmount));
            result.AddRange(System.BitConverter.GetBytes((int)c.Direction));
            result.AddRange(System.BitConverter.GetBytes((int)c.Rotation));
            result.AddRange(System.BitConverter.GetBytes(c.ID));
            result.AddRange(System.BitConverter.GetBytes(c.PlayerID));

            return result.ToArray();
        }

        public static System.Object Deserialize(byte[] data)
        {
            // Prefabs and sprites are not part of the bytes, so they stay unset on the new
            // instance.
            var result = CreateInstance<Card>();
            int index = 0;

            // Input shorter than 20 bytes throws.
            result.MoveAmount = System.BitConverter.ToInt32(data, index);
            index += 4;
            result.Direction = (Direction)System.BitConverter.ToInt32(data, index);
            index += 4;
            result.Rotation = (Rotation)System.BitConverter.ToInt32(data, index);
            index += 4;
            result.ID = System.BitConverter.ToInt32(data, index);
            index += 4;
            result.PlayerID = System.BitConverter.ToInt32(data, index);
            index += 4;

            return result;
        }
    }

    [System.Serializable]
    public class CardDeckContainer
    {
        public Card Card;
        public int CardAmount;
    }
}
