/*
 * Holds the fields every card asset shares; the card serializers write the title, main text and
 * deck index, but not the sprite.
 */
using UnityEngine;
using System;
namespace AlvoVio.Turing{
    [Serializable]
    public class CardBase : ScriptableObject
    {
        [Tooltip("The title of the card")] 
        public string Title = "";
        [Tooltip("The main body of text on the card")] 
        public string MainText = "";
        [Tooltip("The main sprite of the card")]
        [SerializeField]
        public Sprite CardSprite;
        [SerializeField]
        [HideInInspector]
        private string _cardSpriteSerialized = "";
        public int IndexInDeck;
    }
}
