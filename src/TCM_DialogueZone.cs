/*
 * Runs a dialogue zone whose lines come either from an XML resource, through the ids in
 * DialogueLineIds, or from the base Dialogue string array when no ids are set. Start loads the XML
 * once. Each StartDialogue call spawns the box if none is playing, then advances one line through
 * PlayNextDialogue. Stepping past the last line fades the box out and calls EndDialogue, which
 * destroys the box, releases frozen characters and rearms or disables the zone.
 */
namespace SyviNo
{  
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using System;
using System.Globalization;

public class TCM_DialogueZone : DialogueZone
{
    [UnityEngine.Header("Dialogue XML")]
    public string DialogueXmlPath;
    public string[] DialogueLineIds;
    protected XmlDocument _dialogueXmlFile;
    protected int _currentDialogueIndex;

    [UnityEngine.Header("Dialogue Box Prefab")]
    public GameObject DialogueBoxPrefab;
    public Vector3 SpawnPosition;
    

    /// <summary>
    /// On Start, load the dialogue from the xml file
    /// </summary>
    public virtual void Start()
    {
        _dialogueXmlFile = LoadXmlFile(DialogueXmlPath);
    }

    /// <summary>
    /// Loads the xml file, if a path is provided
    /// </summary>
    /// <param name="xmlPath"></param>
    /// <returns></returns>
    protected virtual XmlDocument LoadXmlFile(string xmlPath)
    {
        XmlDocument xmlFile = new XmlDocument();
        // With no resolver, the parser does not fetch external entities or DTDs referenced by the
        // XML.
        xmlFile.XmlResolver = null;
        // An empty path yields an empty document with no root element, so every later lookup finds
        // nothing and returns a default DialogueInfo with no text.
        if (xmlPath != "") {
            // The path is relative to a Resources folder and given without extension; the asset's
            // text is parsed into the document.
            TextAsset textAsset = (TextAsset)Resources.Load(xmlPath); 
            xmlFile.LoadXml(textAsset.text);
            return xmlFile;
        } else {
            return xmlFile;
        }
    }

    /// <summary>
    /// Loads the dialogue given the dialogue line id, if can be found in the xml file
    /// </summary>
    /// <param name="xmlFile"></param>
    /// <param name="lineId"></param>
    /// <returns></returns>
    protected virtual DialogueInfo LoadDialogueFromXmlFile(XmlDocument xmlFile, string lineId)
    {
        DialogueInfo dialogue = new DialogueInfo();
        
        if(!String.IsNullOrEmpty(lineId)) {
            // The line id is used as an XPath relative to the root element, so an id like "intro"
            // selects the first child element named intro. The ?. operators give null for an empty
            // document.
            XmlNode dialogueXmlNode = xmlFile.DocumentElement?.SelectSingleNode(lineId);
            if (dialogueXmlNode?.Attributes != null) {
                // The attributes text, type, R, G, B, face and readtime are each read by name, so
                // every one must be present on the element.
                dialogue.Text = dialogueXmlNode.Attributes["text"].Value;

                // Get the type
                string typeLabel = dialogueXmlNode.Attributes["type"].Value;
                // Unrecognized type labels fall back to DialogueType.Null, which the box treats as
                // a non-dialogue line and shows no portrait for.
                switch(typeLabel) {
                    case "thought":
                        dialogue.Type = DialogueType.Thought;
                        break;
                    
                    case "dialogue":
                        dialogue.Type = DialogueType.Dialogue;
                        break;

                    case "wait":
                        dialogue.Type = DialogueType.Wait;
                        break;

                    default:
                        dialogue.Type = DialogueType.Null;
                        break;
                }

                // Get the color
                float red = float.Parse(dialogueXmlNode.Attributes["R"].Value, CultureInfo.InvariantCulture);
                float green = float.Parse(dialogueXmlNode.Attributes["G"].Value, CultureInfo.InvariantCulture);
                float blue = float.Parse(dialogueXmlNode.Attributes["B"].Value, CultureInfo.InvariantCulture);
                dialogue.Color = new Color(red, green, blue, 1.0f);

                dialogue.PortraitId = dialogueXmlNode.Attributes["face"].Value;
                dialogue.ReadTime = float.Parse(dialogueXmlNode.Attributes["readtime"].Value, CultureInfo.InvariantCulture);
            }
        }
        
        return dialogue;
    }

    /// <summary>
    /// Spawns the dialogue box, if needed
    /// </summary>
    public override void StartDialogue()
    {
        if (_collider == null) { return; }
        
        // if the zone has already been activated and can't be activated more than once, we do nothing and exit.	
        if (_activated && !ActivableMoreThanOnce)
        { return; }

        // if the zone is not activable, we do nothing and exit.
        if (!_activable)
        { return; }

        // Freezing happens on every call that passes the checks above, and the activating
        // character is set idle only when ShouldUpdateState is on.
        if (!CanMoveWhileTalking) { 
            LevelManager.Instance.FreezeCharacters();
            if (ShouldUpdateState) { 
                _characterButtonActivation.GetComponent<Character>().MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }
        }
        
        // The box is built once per playthrough; later calls reuse it and only advance the line.
        if (!_playing)
        {
            GameObject tempDialogueBox = Instantiate(DialogueBoxPrefab ? DialogueBoxPrefab : (GameObject)Resources.Load("GUI/DialogueBox"));
            _dialogueBox = tempDialogueBox.GetComponent<DialogueBox>();
            _dialogueBox.transform.position = SpawnPosition;
            _dialogueBox.ChangeColor(TextBackgroundColor, TextColor);
            _dialogueBox.ButtonActive(ButtonHandled);

            if (BoxesFollowZone)
            {
                _dialogueBox.transform.SetParent(this.gameObject.transform);
            }

            if (TextFont != null)
            {
                _dialogueBox.DialogueText.font = TextFont;
            }
            if (TextSize != 0)
            {
                _dialogueBox.DialogueText.fontSize = TextSize;
            }

            _dialogueBox.DialogueText.alignment = Alignment;

            if (!ArrowVisible)
            {
                _dialogueBox.HideArrow();
            }
            _playing = true;
        }
        
        StartCoroutine(PlayNextDialogue());
    }

    /// <summary>
    /// Plays the next dialogue
    /// </summary>
    protected override IEnumerator PlayNextDialogue()
    {
        if (_dialogueBox == null) { yield break; }

        // handles the new dialogue box
        if (DialogueLineIds.Length > 0) {
            if(_currentDialogueIndex < DialogueLineIds.Length) {
                DialogueInfo dialogue = LoadDialogueFromXmlFile(_dialogueXmlFile, DialogueLineIds[_currentDialogueIndex]);
            
                // A line with no text leaves the box's text and DialogueInfo unchanged, yet the
                // box still fades in and the index still advances.
                if(dialogue.IsValid()) {
                    if (_dialogueBox.DialogueText != null)
                    {
                        _dialogueBox.ChangeText(dialogue.Text);
                    }
                    
                    TCM_DialogueBox newDialogueBox = _dialogueBox as TCM_DialogueBox;

                    if(newDialogueBox != null) {
                        // DialogueInfo is assigned before FadeIn below, because FadeIn reads it to
                        // pick the portrait.
                        newDialogueBox.DialogueInfo = dialogue;
                    }
                }
                _dialogueBox.FadeIn(FadeDuration);

                _currentDialogueIndex++;
            } else {
                _currentDialogueIndex = 0;

                _dialogueBox.FadeOut(FadeDuration);
                yield return _messageDurationWFS;
                
                EndDialogue();
                yield break;
            }

        } else {
            // Every line after the first fades the previous one out and waits the transition time
            // before the next is shown.
            if (_currentIndex != 0)
            {
                _dialogueBox.FadeOut(FadeDuration);
                
                yield return _transitionTimeWFS;
            }

            if (_currentIndex >= Dialogue.Length)
            {
                _currentIndex = 0;
                EndDialogue();
                yield break;
            }

            if (_dialogueBox.DialogueText != null)
            {
                _dialogueBox.FadeIn(FadeDuration);
                _dialogueBox.DialogueText.text = Dialogue[_currentIndex];
            }

            _currentIndex++;
        }
        
        // Without a button, AutoNextDialogue is started after each line so the dialogue moves on
        // without input.
        if (!ButtonHandled)
        {
            StartCoroutine(AutoNextDialogue());
        }
    }

    protected virtual void EndDialogue()
    {
        Destroy(_dialogueBox.gameObject);

        // The collider is disabled and the zone marked activated, so the zone cannot be triggered
        // again until it is rearmed.
        _collider.enabled = false;
            _activated = true;

        if (!CanMoveWhileTalking) {
            LevelManager.Instance.UnFreezeCharacters();
        }

        if(_characterButtonActivation != null) {
            _characterButtonActivation.InButtonActivatedZone = false;
            _characterButtonActivation.ButtonActivatedZone = null;
        }

        // if the zone is set to reactivate, we reactivate it after a short delay
        if (ActivableMoreThanOnce) {
            // _activable false makes StartDialogue return early, and _playing false makes the next
            // start spawn a new box.
            _activable = false;
            _playing = false;
            StartCoroutine(Reactivate());
        // otherwise we disable it.	
        } else {
            gameObject.SetActive(false);
        }
    }
}
}
