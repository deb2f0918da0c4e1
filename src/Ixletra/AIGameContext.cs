/*
 * Holds a grid puzzle level as a ScriptableObject asset and converts it into the A* search
 * library's GameContext. Init must run before GameContext or AISolver are read: it finds the
 * scene's AISolver, turns the coin and obstacle grid lists into position sets, merges card
 * containers into card counts, and builds the context with the start, direction and goal. The two
 * ConvertCard overloads translate cards between the game's form and the search form in each
 * direction, and StartPositionWorld maps the start cell onto world coordinates using the scene
 * grid's cell size.
 */
using System.Collections.Generic;
using UnityEngine;
using AStar = QuirkyCircuitsAstar;

namespace AlvoVio.Ixletra
{
    [CreateAssetMenu(fileName = "new AIGameContext", menuName = "AlvoVio/QuirkyCircuits/AIGameContext")]
    public class AIGameContext : ScriptableObject
    {
        /// <summary>
        /// Set by Init from the serialized fields and rebuilt on each Init call; it is not edited
        /// in the inspector.
        /// </summary>
        [HideInInspector] public AStar.GameContext GameContext;

        [SerializeField] private int _columns = 5;
        [SerializeField] private int _rows = 5;
        [SerializeField] private Vector2Int[] _coinGridPositions;
        [SerializeField] private Vector2Int[] _obstaclePositions;
        [SerializeField] private AStar.Enums.Direction _startDirection;
        [SerializeField] private Vector2Int _startPosition = Vector2Int.zero;
        [SerializeField] private Vector2Int _goalPosition = Vector2Int.zero;
        [SerializeField] private CardDeckContainer[] _cardsContainer;
        /// <summary>
        /// Grid origin of the level: in StartPositionWorld, x grows with the start column while y
        /// shrinks as the start row grows.
        /// </summary>
        public Vector2 LevelLeftTopCoords = Vector2.zero;

        private AISolver _aiSolver;

        public int Rows => _rows;
        public int Columns => _columns;

        public Vector2Int[] CoinGridPositions => _coinGridPositions;
        public Vector2Int[] ObstaclePositions => _obstaclePositions;
        public Vector2Int StartPositionGrid
        {
            get
            {
                return new Vector2Int(_startPosition.x, _startPosition.y);
            }
        }
        public Vector2Int StartPositionWorld
        {
            get
            {
                // Each coordinate is truncated to int before being multiplied by the truncated
                // cell size; e.g. origin (2.5, 4), start (1, 1) and cell size 2 on x and z give x
                // = (int)3.5 × 2 = 6 and y = (int)(4 − 1) × 2 = 6.
                return new Vector2Int((int)(LevelLeftTopCoords.x + _startPosition.x) * (int)GameManager.Instance.Grid.CellSize.x,
                    (int)(LevelLeftTopCoords.y - _startPosition.y) * (int)GameManager.Instance.Grid.CellSize.z);
            }
        }

        public Vector3 StartDirection
        {
            get
            {
                switch(_startDirection)
                {
                    case AStar.Enums.Direction.North:
                        return Vector3.forward;
                    case AStar.Enums.Direction.East:
                        return Vector3.right;
                    case AStar.Enums.Direction.South:
                        return Vector3.back;
                    case AStar.Enums.Direction.West:
                        return Vector3.left;
                    // Any direction other than the four named ones falls back to forward, the same
                    // as North.
                    default:
                        return Vector3.forward;
                }
            }
        }
        public CardDeckContainer[] Cards => _cardsContainer;

        public AISolver AISolver => _aiSolver;
        public Vector2Int GoalPosition => _goalPosition;

        public void Init()
        {
            _aiSolver = FindObjectOfType<AISolver>();

            HashSet<AStar.Position> coins = InitCoins();
            HashSet<AStar.Position> obstacles = InitObstacles();
            // Coins, obstacles and card containers all need assigned arrays, since each helper
            // loops over its array's Length.
            Dictionary<AStar.Card, int> cards = InitCards();

            AStar.Position startPosition = new AStar.Position(_startPosition.x, _startPosition.y);
            AStar.Position goalPosition = new AStar.Position(_goalPosition.x, _goalPosition.y);

            GameContext = new AStar.GameContext(_rows, _columns, coins, obstacles, cards, startPosition, _startDirection, goalPosition);
        }

        private HashSet<AStar.Position> InitCoins()
        {
            HashSet<AStar.Position> coins = new HashSet<AStar.Position>();

            for (int i = 0; i < _coinGridPositions.Length; i++)
            {
                Vector2Int coinGridPosition = _coinGridPositions[i];
                coins.Add(new AStar.Position(coinGridPosition.x, coinGridPosition.y));
            }

        return coins;
        }

        private HashSet<AStar.Position> InitObstacles()
        {
            HashSet<AStar.Position> obstacles = new HashSet<AStar.Position>();

            for (int i = 0; i < _obstaclePositions.Length; i++)
            {
                Vector2Int obstacleGridPosition = _obstaclePositions[i];
                obstacles.Add(new AStar.Position(obstacleGridPosition.x, obstacleGridPosition.y));
            }

            return obstacles;
        }

        private Dictionary<AStar.Card, int> InitCards()
        {
            Dictionary<AStar.Card, int> newCards = new Dictionary<AStar.Card, int>();

            for (int i = 0; i < Cards.Length; i++)
            {
                AStar.Card card = ConvertCard(Cards[i].Card);
                // Containers whose converted cards are equal keys share one entry with summed
                // counts, e.g. amounts 2 and 3 give 5.
                if (newCards.ContainsKey(card))
                {
                    newCards[card] += Cards[i].CardAmount;
                }
                else
                {
                    newCards.Add(card, Cards[i].CardAmount);
                }
            }

            return newCards;
        }

        public AStar.Card ConvertCard(Card gameCard)
        {
            AStar.Enums.Rotation newRotation;
            int forwardPos = 0;

            // Forward keeps MoveAmount as a positive step and Backward negates it, e.g. Backward 2
            // becomes −2; any other direction moves 0.
            switch (gameCard.Direction)
            {
                case Direction.Forward:
                    forwardPos = gameCard.MoveAmount;
                    break;
                case Direction.Backward:
                    forwardPos = -gameCard.MoveAmount;
                    break;
                default:
                    forwardPos = 0;
                    break;
            }

            // Cw and Ccw map to Right and Left, UTurn to Uturn, and anything not named here
            // becomes NoRotation.
            switch (gameCard.Rotation)
            {
                case Rotation.Cw:
                    newRotation = AStar.Enums.Rotation.Right;
                    break;
                case Rotation.Ccw:
                    newRotation = AStar.Enums.Rotation.Left;
                    break;
                case Rotation.UTurn:
                    newRotation = AStar.Enums.Rotation.Uturn;
                    break;
                default:
                    newRotation = AStar.Enums.Rotation.NoRotation;
                    break;
            }

            return new AStar.Card(newRotation, forwardPos);
        }

        public Card ConvertCard(AStar.Card aiCard)
        {
            // A copy of card ID 0 serves as a scratch template, so its fields can be written
            // without changing the shared card.
            Card newCard = Instantiate(GameManager.Instance.GetCardFromID(0));

            int forwardPos = aiCard.ForwardPosition;
            // Only steps 1 to 3 forward and 1 to 2 backward have a match; any other value, e.g. −3
            // or 4, becomes Forward with MoveAmount 0.
            switch (forwardPos)
            {
                case 1:
                    newCard.Direction = Direction.Forward;
                    newCard.MoveAmount = 1;
                    break;
                case 2:
                    newCard.Direction = Direction.Forward;
                    newCard.MoveAmount = 2;
                    break;
                case 3:
                    newCard.Direction = Direction.Forward;
                    newCard.MoveAmount = 3;
                    break;
                case -1:
                    newCard.Direction = Direction.Backward;
                    newCard.MoveAmount = 1;
                    break;
                case -2:
                    newCard.Direction = Direction.Backward;
                    newCard.MoveAmount = 2;
                    break;
                default:
                    newCard.Direction = Direction.Forward;
                    newCard.MoveAmount = 0;
                    break;
            }

            AStar.Enums.Rotation forwardRotation = aiCard.Rotation;
            switch (forwardRotation)
            {
                case AStar.Enums.Rotation.Left:
                    newCard.Rotation = Rotation.Ccw;
                    break;
                case AStar.Enums.Rotation.Right:
                    newCard.Rotation = Rotation.Cw;
                    break;
                case AStar.Enums.Rotation.Uturn:
                    newCard.Rotation = Rotation.UTurn;
                    break;
                case AStar.Enums.Rotation.NoRotation:
                    newCard.Rotation = Rotation.None;
                    break;
                // An unlisted rotation leaves the template's own rotation in place.
                default:
                    break;
            }

            // The first existing card with the same move amount, direction and rotation replaces
            // the scratch copy, which is destroyed; with no match, the new copy itself is
            // returned.
            foreach (Card gameCard in GameManager.Instance.AllCards)
            {
                if (gameCard.MoveAmount == newCard.MoveAmount && gameCard.Direction == newCard.Direction && gameCard.Rotation == newCard.Rotation)
                {
                    Destroy(newCard);
                    newCard = gameCard;
                    break;
                }
            }

            return newCard;
        }
    }
}
