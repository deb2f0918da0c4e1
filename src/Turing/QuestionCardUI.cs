/*
 * A question card that uses the shared card display and flip behaviour unchanged.
 */
using UnityEngine;

namespace AlvoVio.Turing
{
    public class QuestionCardUI : TuringCardUI
    {
    }
}
