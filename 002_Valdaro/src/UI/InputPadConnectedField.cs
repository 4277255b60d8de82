/*
 * Turns taps on a digit and letter keypad into a fixed-length code shown one character per box.
 * Awake wires each pad button to PadInputConfirmed and the clear button to Erase. Both of these,
 * like the public SetText, update the string _currentInput, the boxes and the highlight, then
 * raise TextChanged with the text and whether every box is filled. The highlight follows the
 * string length: the box at index Length is the next to fill, and no box is lit once the string is
 * as long as the box list.
 */
using System;
using System.Collections.Generic;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    [Serializable]
    public class InputPadConnectedField : MonoBehaviour
    {
        /// <summary>
        /// Letters are assigned by position in _padCharacterButtons, so the first button types "A"
        /// and the sixth "F". The list can hold at most six buttons without running past this
        /// array.
        /// </summary>
        private readonly string[] _alphabetCharacters = { "A", "B", "C", "D", "E", "F" };


        /// <summary>
        /// Raised after every erase, keypad entry and SetText call, with the current text and
        /// IsComplete.
        /// </summary>
        public event Action<string, bool> TextChanged;

        [SerializeField] private List<InputPadFieldBox> _fieldBoxes;
        [SerializeField] private List<Button> _padNumberButtons;
        [SerializeField] private List<Button> _padCharacterButtons;
        [SerializeField] private Button _clearButton;
        [SerializeField] private Sprite _highlightSprite;
        [SerializeField] private Sprite _defaultSprite;

        /// <summary>
        /// Starts as "" in Awake, and SetText turns null into "", so the other methods read Length
        /// without a null check.
        /// </summary>
        private string _currentInput;
        /// <summary>
        /// The box lit last time, kept so the next call can restore its default sprite even after
        /// the input has filled every box.
        /// </summary>
        private InputPadFieldBox _currentHighlightedBox;

        public string CurrentInput { get { return _currentInput; } }
        /// <summary>
        /// True only when the text is exactly as long as the box list; with four boxes "12AB" is
        /// complete and "12A" is not.
        /// </summary>
        public bool IsComplete { get { return _currentInput != null && _currentInput.Length == _fieldBoxes.Count; } }
        public bool IsEmpty { get { return string.IsNullOrEmpty(_currentInput); } }

        private void Awake()
        {
            _currentInput = "";

            int i = 0;
            // Digits come from list order: the first number button types "0", the second "1", and
            // so on, so the serialized order of _padNumberButtons decides which digit each button
            // enters.
            foreach (var button in _padNumberButtons)
            {
                // A fresh local in each iteration lets every closure keep its own digit instead of
                // the shared counter's final value.
                var buttonText = i.ToString();
                button.SafeAddListenerWithClip(() => PadInputConfirmed(buttonText), "LiftSelectorSwipe");
                i++;
            }

            i = 0;
            foreach (var button in _padCharacterButtons)
            {
                var buttonText = _alphabetCharacters[i];
                button.SafeAddListener(() => PadInputConfirmed(buttonText));
                i++;
            }

            // Each box receives both sprites and is cleared before the first highlight is applied.
            foreach (var fieldBox in _fieldBoxes)
            {
                fieldBox.Setup(_defaultSprite, _highlightSprite);
            }

            _clearButton.SafeAddListenerWithClip(Erase, "LiftSelectorSwipe");

            // The string is empty at this point, so this lights box 0.
            HighlightCurrentField();
        }

        private void Erase()
        {
            if (_currentInput.Length > 0)
            {
                // The last filled box sits at Length - 1, so it must be cleared before the string
                // is shortened; characters beyond the boxes have no box to clear.
                if (_currentInput.Length <= _fieldBoxes.Count)
                    _fieldBoxes[_currentInput.Length - 1].Clear();
                _currentInput = _currentInput.Substring(0, _currentInput.Length - 1);
            }

            // Runs even when the string was already empty, so listeners still hear about a clear
            // tap.
            HighlightCurrentField();
            TextChanged.SafeInvoke(_currentInput, IsComplete);
        }

        private void PadInputConfirmed([NotNull] string character)
        {
            int currentCharCount = _currentInput.Length;

            // Taps on a full field are dropped and raise no event.
            if (currentCharCount >= _fieldBoxes.Count)
                return;

            _currentInput += character;
            // The new character goes into the box at the old length; with "3A" typed it lands in
            // box 2, and the highlight then moves to box 3.
            _fieldBoxes[currentCharCount].SetText(character);

            HighlightCurrentField();

            TextChanged.SafeInvoke(_currentInput, IsComplete);
        }

        private void HighlightCurrentField()
        {
            if (_currentHighlightedBox != null)
            {
                _currentHighlightedBox.RemoveHighlight();
            }

            // Once the text fills or exceeds the boxes, nothing is lit; the previous box was
            // already restored above.
            if (_currentInput.Length >= _fieldBoxes.Count)
                return;

            int currentCharCount = _currentInput.Length;

            var highlightedBox = _fieldBoxes[currentCharCount];
            highlightedBox.Highlight();

            _currentHighlightedBox = highlightedBox;
        }

        public void SetText(string newValue)
        {
            // The whole string is stored even when it is longer than the box list, but only the
            // first Count characters are displayed.
            _currentInput = newValue ?? "";

            int i = 0;
            foreach (var fieldbox in _fieldBoxes)
            {
                // Null or empty input clears every box; otherwise box i shows character i of the
                // string when that character exists.
                if (string.IsNullOrEmpty(newValue))
                {
                    fieldbox.Clear();
                }
                else if (newValue.Length > i)
                {
                    fieldbox.SetText(newValue[i].ToString());
                }

                i++;
            }

            HighlightCurrentField();

            TextChanged.SafeInvoke(_currentInput, IsComplete);
        }

        [Serializable]
        public class InputPadFieldBox
        {
            [SerializeField] private TextMeshProUGUI _characterLabel;
            [SerializeField] private Image _boxImage;
            [SerializeField] private GameObject _emptySpacer;

            private Sprite _defaultSprite;
            private Sprite _highlightSprite;

            /// <summary>
            /// Clears the box first so the empty spacer shows before any input arrives.
            /// </summary>
            public void Setup([NotNull] Sprite defaultSprite, [NotNull] Sprite highlightSprite)
            {
                Clear();
                _defaultSprite = defaultSprite;
                _highlightSprite = highlightSprite;
            }

            public void Highlight()
            {
                _boxImage.sprite = _highlightSprite;
            }

            public void Clear()
            {
                _characterLabel.text = "";
                _emptySpacer.SetActive(true);
            }

            public void SetText(string text)
            {
                // The spacer shows only while the box has no text, so passing null or "" behaves
                // like Clear.
                _emptySpacer.SetActive(string.IsNullOrEmpty(text));
                _characterLabel.text = text;
            }

            public void RemoveHighlight()
            {
                _boxImage.sprite = _defaultSprite;
            }

            /// <summary>
            /// Returns the label object's name, which identifies the box when it is printed.
            /// </summary>
            public override string ToString()
            {
                return _characterLabel.name;
            }
        }
    }
}
