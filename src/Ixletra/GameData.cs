/*
 * Holds the shared match state and converts it to and from a flat byte array. Serialize writes
 * each field in a fixed order, followed by a count and key-value pairs for the per-player coins.
 * Deserialize reads the same order back by advancing a byte offset. Both methods must change
 * together whenever a field is added, removed or reordered.
 */
using System.Collections.Generic;
using System;

namespace AlvoVio.Ixletra
{
    [System.Serializable]
    public class GameData
    {
        public GameState GameState = GameState.Setup;
        public bool RobotReachedDestination = false;
        public bool AreCardsExecuting = false;

        public int MaxCardsPerPlayer;
        public int NbrRobotCommandsExecuted = 0;
        public int CollectedCoins = 0;
        public int PlayedCardsCount = 0;
        public int TotalPlayedCardsCount = 0;

        public int BatteryLevel;

        public float GameTimer = 0;
        public bool GamePaused = false;

        public Dictionary<int, int> PlayerCoins = new Dictionary<int, int>();

        /// <summary>
        /// Uses BitConverter's machine byte order, four bytes per int and float and one per bool,
        /// so the fixed part is 35 bytes plus a 4-byte count, and each coin entry adds 8; two
        /// players yield 55 bytes. The argument must be a GameData, or the cast throws.
        /// </summary>
        public static byte[] Serialize(object customType)
        {
            var dataBytes = new System.Collections.Generic.List<byte>();
            var data = (GameData)customType;

            dataBytes.AddRange(BitConverter.GetBytes((int)data.GameState));
            dataBytes.AddRange(BitConverter.GetBytes(data.RobotReachedDestination));
            dataBytes.AddRange(BitConverter.GetBytes(data.AreCardsExecuting));
            dataBytes.AddRange(BitConverter.GetBytes(data.MaxCardsPerPlayer));
            dataBytes.AddRange(BitConverter.GetBytes(data.NbrRobotCommandsExecuted));
            dataBytes.AddRange(BitConverter.GetBytes(data.CollectedCoins));
            dataBytes.AddRange(BitConverter.GetBytes(data.PlayedCardsCount));
            dataBytes.AddRange(BitConverter.GetBytes(data.TotalPlayedCardsCount));
            dataBytes.AddRange(BitConverter.GetBytes(data.BatteryLevel));
            dataBytes.AddRange(BitConverter.GetBytes(data.GameTimer));
            dataBytes.AddRange(BitConverter.GetBytes(data.GamePaused));

            var playerCoins = data.PlayerCoins;
            // The count is written before the entries so Deserialize knows how many 8-byte pairs
            // follow.
            dataBytes.AddRange(BitConverter.GetBytes(playerCoins.Count));
            foreach (var item in playerCoins)
            {
                dataBytes.AddRange(BitConverter.GetBytes(item.Key));
                dataBytes.AddRange(BitConverter.GetBytes(item.Value));
            }

            return dataBytes.ToArray();
        }

        public static object Deserialize(byte[] data)
        {
            // Fields start at their defaults and are all overwritten below, so the Setup default
            // never survives.
            var gameData = new GameData();
            int index = 0;

            // Each step size must match the width written for that field, since a wrong step
            // shifts every later read; an array shorter than expected makes BitConverter throw.
            gameData.GameState = (GameState)BitConverter.ToInt32(data, index);
            index += 4;
            gameData.RobotReachedDestination = BitConverter.ToBoolean(data, index);
            index += 1;
            gameData.AreCardsExecuting = BitConverter.ToBoolean(data, index);
            index += 1;
            gameData.MaxCardsPerPlayer = BitConverter.ToInt32(data, index);
            index += 4;
            gameData.NbrRobotCommandsExecuted = BitConverter.ToInt32(data, index);
            index += 4;
            gameData.CollectedCoins = BitConverter.ToInt32(data, index);
            index += 4;
            gameData.PlayedCardsCount = BitConverter.ToInt32(data, index);
            index += 4;
            gameData.TotalPlayedCardsCount = BitConverter.ToInt32(data, index);
            index += 4;
            gameData.BatteryLevel = BitConverter.ToInt32(data, index);
            index += 4;
            gameData.GameTimer = BitConverter.ToSingle(data, index);
            index += 4;
            gameData.GamePaused = BitConverter.ToBoolean(data, index);
            index += 1;

            // Keys came from a dictionary, so they are normally distinct; if one repeats in the
            // bytes, its first value is kept and later ones are skipped.
            var dictCount = BitConverter.ToInt32(data, index);
            index += 4;
            var playerCoins = new Dictionary<int, int>();
            for (int i = 0; i < dictCount; i++)
            {
                var key = BitConverter.ToInt32(data, index);
                index += 4;
                var value = BitConverter.ToInt32(data, index);
                index += 4;
                if (playerCoins.ContainsKey(key) == false)
                    playerCoins.Add(key, value);
            }
            gameData.PlayerCoins = playerCoins;
            return gameData;
        }
    }
}
