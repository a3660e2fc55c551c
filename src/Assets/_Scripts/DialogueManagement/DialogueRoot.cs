using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dialogue: its sentences in order, each with its text (or Lang key) and an optional tag for the sentence callback.
/// </summary>
[CreateAssetMenu(fileName = "Dialogue", menuName = "Dialogue/Dialogue Root")]
public class DialogueRoot : ScriptableObject
{
    public List<Sentence> sentences = new List<Sentence>();

    [Serializable]
    public class Sentence
    {
        [Tooltip("Text or Lang key")]
        public string text;
        [Tooltip("Sent to the sentence callback when the sentence shows")]
        public string trigger;
    }
}
