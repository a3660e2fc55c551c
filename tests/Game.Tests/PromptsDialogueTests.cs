/*
 * Exercises device-based icon switching, on-screen button prompts, menu selection sound and
 * dialogue triggers inside a small built level. Tests build a flat level with Ground, then place
 * trigger components with Zone, which fills the component while its object is inactive and
 * activates it afterwards, so the component is enabled with its fields already set. Prompts are
 * read from the children of the level's context transform, indexed by inButton, and their label,
 * icon and active flag are compared with expected values. Dialogues are built from text and
 * trigger pairs by Dialogue and advanced by tapping A, while event listeners record the order of
 * callbacks.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Input, button prompts and dialogue triggers, as Raccoo meets them in a level.
    public class PromptsDialogueTests : GameTest
    {
        /// <summary>
        /// One frame at 60 frames per second, about 0.0167 seconds, used with Host.Step to advance
        /// a single update.
        /// </summary>
        const float Frame = 1f / 60f;

        /// <summary>
        /// Relies on the context transform holding one child per inButton value in enum order,
        /// since the cast turns the button straight into a child index.
        /// </summary>
        static GameObject Prompt(Level level, inButton button) => level.context.transform.GetChild((int)button).gameObject;

        /// <summary>
        /// Takes the first Text found on the prompt or under it; the action label, such as Talk, is
        /// checked against it.
        /// </summary>
        static string Label(Level level, inButton button) => Prompt(level, button).GetComponentInChildren<Text>().text;

        /// <summary>
        /// The sprite of the Image on the prompt object itself, compared by reference with the
        /// sprites made in Icons.
        /// </summary>
        static Sprite Icon(Level level, inButton button) => Prompt(level, button).GetComponent<Image>().sprite;

        static InputIcons Icons(string device)
        {
            // Builds a fresh icon set per device whose four face-button sprites are new objects
            // named after the device and direction, so Assert.Same can tell one set's sprites from
            // another's.
            InputIcons icons = ScriptableObject.CreateInstance<InputIcons>();
            icons.southButton = new Sprite { name = device + "South" };
            icons.eastButton = new Sprite { name = device + "East" };
            icons.westButton = new Sprite { name = device + "West" };
            icons.northButton = new Sprite { name = device + "North" };
            return icons;
        }

        // A trigger box in front of the player, inactive until filled in, as the scene holds it
        static T Zone<T>(Vector3 position, System.Action<T> fill = null) where T : MonoBehaviour
        {
            GameObject go = new GameObject(typeof(T).Name);
            // Deactivated before components are added, so anything the component does on enable
            // runs only after fill has set its fields.
            go.SetActive(false);
            go.transform.position = position;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // A 2 by 2 by 2 trigger box reaching one unit from position along each axis.
            box.size = new Vector3(2, 2, 2);
            T t = go.AddComponent<T>();
            // fill is optional; with null the component keeps its default field values.
            fill?.Invoke(t);
            go.SetActive(true);
            return t;
        }

        static Level Ground()
        {
            Level level = Level.Build();
            // The slab is centred at y = -0.5 with height 1, so its top face is at y = 0.
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 40));
            // Runs 0.3 seconds so the new level settles before a test acts on it.
            Host.Run(.3f);
            return level;
        }

        static DialogueRoot Dialogue(params (string text, string trigger)[] sentences)
        {
            DialogueRoot root = ScriptableObject.CreateInstance<DialogueRoot>();
            // Sentences are added in the given order; a null trigger leaves a sentence without a
            // trigger name, while a name such as wave lets a listener with that trigger react when
            // the sentence is reached.
            foreach (var s in sentences) root.sentences.Add(new DialogueRoot.Sentence { text = s.text, trigger = s.trigger });
            return root;
        }

        [Fact]
        public void F14_InputIconsAndPrompts()
        {
            // the detector of the menu, kept on loading the level: the icon set and the prompts follow the device paired
            InputIcons keyboard = Icons("Keyboard"), xbox = Icons("Xbox"), dualshock = Icons("DualShock");
            GameObject detectorGo = new GameObject("InputDetector");
            // The detector gets its three icon sets before activation and is created before Ground
            // builds the level, standing in for the menu detector that stays alive when the level
            // loads.
            detectorGo.SetActive(false);
            InputDetector detector = detectorGo.AddComponent<InputDetector>();
            Set(detector, "keyboard", keyboard);
            Set(detector, "dualshock", dualshock);
            Set(detector, "xbox", xbox);
            detectorGo.SetActive(true);
            Level level = Ground();
            // With no gamepad paired yet, the A prompt shows the keyboard set's south sprite.
            Assert.Same(keyboard.southButton, Icon(level, inButton.AButton));
            InputIcons shown = null;
            // Records the icon set passed by the static UpdateButtonIcon event on each device
            // change.
            InputDetector.UpdateButtonIcon += p => shown = p;
            // Pairing a gamepad with an Xbox controller layout switches the X prompt to the Xbox
            // west sprite; in these checks A maps to south, B to east and X to west.
            InputUser.NotifyChange(InputUserChange.DevicePaired, Gamepad.Connect("XInputControllerWindows"));
            Assert.Same(xbox.westButton, Icon(level, inButton.XButton));
            InputUser.NotifyChange(InputUserChange.DevicePaired, Gamepad.Connect("DualShock4GamepadHID"));
            Assert.Same(dualshock, shown);
            Assert.Same(dualshock.eastButton, Icon(level, inButton.BButton));
            Assert.Equal(InputType.gamepad, InputDetector.inputType);
            // Pairing the keyboard and then the mouse must end with the keyboard set current and
            // the input type back to keyboard.
            InputUser.NotifyChange(InputUserChange.DevicePaired, Keyboard.current);
            InputUser.NotifyChange(InputUserChange.DevicePaired, Mouse.current);    // paired with the keyboard
            Assert.Same(keyboard, InputDetector.current);
            Assert.Equal(InputType.keyboard, InputDetector.inputType);
            Assert.Same(keyboard.southButton, Icon(level, inButton.AButton));

            // a button prop: prompt near it, A starts, B ends
            int started = 0, ended = 0;
            // Half a unit along z from the origin, so the 2-unit trigger box reaches the player's
            // position at once.
            ButtonInteractable prop = Zone<ButtonInteractable>(new Vector3(0, .5f, .5f), b =>
            {
                Set(b, "actionStart", ActionTag.toTalk);
                Set(b, "actionEnd", ActionTag.toDrop);
                Set(b, "button", inButton.AButton);
                Set(b, "onStartInteractionEvent", new UnityEvent());
                Set(b, "onEndInteractionEvent", new UnityEvent());
            });
            // Listeners go on the events stored in the prop, which are the ones handed in by fill,
            // so each counter counts that event's invocations.
            Get<UnityEvent>(prop, "onStartInteractionEvent").AddListener(() => started++);
            Get<UnityEvent>(prop, "onEndInteractionEvent").AddListener(() => ended++);
            // 0.1 s lets the trigger register the player; the start action toTalk is expected to
            // appear as Talk.
            Host.Run(.1f);
            Assert.Equal("Talk", Label(level, inButton.AButton));
            // After A starts the interaction the B prompt appears for the end action; after B ends
            // it, B hides and the A prompt returns, so the prop can be started again.
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(1, started);
            Assert.True(Prompt(level, inButton.BButton).activeSelf);
            Tap(InputControl.current.Main.BButton);
            Assert.Equal(1, ended);
            Assert.False(Prompt(level, inButton.BButton).activeSelf);
            Assert.True(Prompt(level, inButton.AButton).activeSelf);

            // a grabbable's prompt shows while Raccoo is near and facing it
            GameObject crate = new GameObject("Crate");
            crate.SetActive(false);
            // Placed 0.6 units along +z from the player, close enough for the prompt to show while
            // he faces it.
            crate.transform.position = level.player.transform.position + new Vector3(0, 0, .6f);
            ShowContextButton context = crate.AddComponent<ShowContextButton>();
            Set(context, "_inButton", inButton.XButton);
            Set(context, "_actionTag", ActionTag.toGrab);
            Set(context, "runInLateUpdate", true);
            crate.SetActive(true);
            Host.Run(.1f);
            Assert.True(Prompt(level, inButton.XButton).activeSelf);
            // Turning the player 180 degrees about y makes him face away from the crate; 0.7 s
            // gives the prompt time to hide.
            level.player.transform.rotation = Quaternion.Euler(0, 180, 0);
            Host.Run(.7f);
            Assert.False(Prompt(level, inButton.XButton).activeSelf);

            // menus: the element selects itself and the selection plays the change sound
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject buttonGo = new GameObject("Continue");
            buttonGo.SetActive(false);
            buttonGo.AddComponent<Button>();
            buttonGo.AddComponent<UIOnSelectButtonSound>();
            buttonGo.AddComponent<EventSetSelectElement>();
            // Clears the recorded sound events before activation, so WasPlayed reflects only what
            // the selection causes.
            RuntimeManager.ClearPlayed();
            buttonGo.SetActive(true);
            // One frame is enough for the element to select itself and for the change sound to be
            // recorded.
            Host.Step(Frame);
            Assert.Same(buttonGo, EventSystem.current.currentSelectedGameObject);
            Assert.True(RuntimeManager.WasPlayed("event:/UI/ButtonChange"));
            // Any error logged during the test fails it, even when every other check passes.
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F15_DialogueTriggerAndListeners()
        {
            Level level = Ground();
            var order = new List<string>();
            // This listener goes into the trigger's listener list below and adds wave to order
            // when the second sentence, which carries that trigger name, is reached.
            var wave = new DialogueSequenceListener { trigger = "wave" };
            wave.onTriggerEvent.AddListener(() => order.Add("wave"));
            // At z = 8 the 2-unit box does not reach the player at the start.
            DialogueTrigger talk = Zone<DialogueTrigger>(new Vector3(0, .5f, 8f), d =>
            {
                Set(d, "dialogueRoot", Dialogue(("hello", null), ("bye", "wave")));
                Set(d, "listeners", new List<DialogueSequenceListener> { wave });
            });
            Get<UnityEvent>(talk, "onTriggerDialogueEvent").AddListener(() => order.Add("start"));
            Get<UnityEvent>(talk, "onEndDialogueEvent").AddListener(() => order.Add("end"));
            Host.Run(.1f);
            level.player.transform.position = new Vector3(0, 0, 8f);
            Host.Run(.1f);
            Assert.True(Prompt(level, inButton.AButton).activeSelf);
            Assert.Equal("Talk", Label(level, inButton.AButton));
            // The first A starts the dialogue; one frame later the prompt is hidden and order
            // holds only start.
            Tap(InputControl.current.Main.AButton);
            Host.Step(Frame);
            Assert.False(Prompt(level, inButton.AButton).activeSelf);
            Assert.Equal(new[] { "start" }, order);
            // Each further A advances one sentence: the second tap reaches bye, which fires wave,
            // and the third ends the dialogue, giving the order start, wave, end.
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(new[] { "start", "wave" }, order);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(new[] { "start", "wave", "end" }, order);

            // TriggerTest: the legacy Jump button starts the dialogue of its DialogueTrigger
            int ended = 0;
            // A second trigger at x = 10 with its isTrigger field false and no action tag; the
            // TriggerTest component on its object is what starts it here.
            DialogueTrigger legacy = Zone<DialogueTrigger>(new Vector3(10, .5f, 0), d =>
            {
                Set(d, "isTrigger", false);
                Set(d, "actionTag", ActionTag.none);
                Set(d, "dialogueRoot", Dialogue(("hi", null)));
                d.gameObject.AddComponent<TriggerTest>();
            });
            Get<UnityEvent>(legacy, "onEndDialogueEvent").AddListener(() => ended++);
            level.player.transform.position = new Vector3(10, 0, 0);
            Host.Run(.1f);
            Assert.True(Prompt(level, inButton.AButton).activeSelf);
            // Holds the legacy Jump button for one frame through the old Input API; the dialogue
            // it starts has one sentence, so one A tap ends it and fires onEndDialogueEvent once.
            Input.PressButton("Jump");
            Host.Step(Frame);
            Input.ReleaseButton("Jump");
            Host.Run(.1f);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(1, ended);

            // a dialogue that froze Raccoo, replaced by one that doesn't, lets him go and runs its end callback
            int frozenEnded = 0;
            // Started on DialogueManager.main with an end callback and no third argument; a frame
            // later the player is in his static state.
            DialogueManager.main.StartDialogue(Dialogue(("wait", null)), () => frozenEnded++);
            Host.Step(Frame);
            Assert.Same(level.player.staticState, level.player.currentState);
            // A second dialogue, with a null callback and false, replaces the first; after one
            // frame and an A tap to close it, the first dialogue's callback has run once and the
            // player is out of the static state.
            DialogueManager.main.StartDialogue(Dialogue(("look", null)), null, false);
            Host.Step(Frame);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(1, frozenEnded);
            Assert.NotSame(level.player.staticState, level.player.currentState);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void DialogueTriggerOnceOnEntryAndLeaving()
        {
            Level level = Ground();
            int starts = 0;
            // played on entry, once: leaving and coming back does not play it again
            DialogueTrigger once = Zone<DialogueTrigger>(new Vector3(0, .5f, 8f), d =>
            {
                // With playOnTriggerEnter and triggerOnce true and no action tag, entering the box
                // starts the dialogue without pressing A.
                Set(d, "playOnTriggerEnter", true);
                Set(d, "triggerOnce", true);
                Set(d, "actionTag", ActionTag.none);
                Set(d, "dialogueRoot", Dialogue(("hello", null)));
            });
            Get<UnityEvent>(once, "onTriggerDialogueEvent").AddListener(() => starts++);
            // Two round trips, each entering, tapping A to close the single sentence and leaving
            // to the origin; starts must still be 1 after the second entry.
            for (int i = 0; i < 2; i++)
            {
                level.player.transform.position = new Vector3(0, 0, 8f);
                Host.Run(.2f);
                Tap(InputControl.current.Main.AButton);
                level.player.transform.position = Vector3.zero;
                Host.Run(.2f);
            }
            Assert.Equal(1, starts);

            // leaving before A takes the prompt away and A no longer starts it
            DialogueTrigger prompt = Zone<DialogueTrigger>(new Vector3(8, .5f, 0), d => Set(d, "dialogueRoot", Dialogue(("hi", null))));
            int promptStarts = 0;
            Get<UnityEvent>(prompt, "onTriggerDialogueEvent").AddListener(() => promptStarts++);
            level.player.transform.position = new Vector3(8, 0, 0);
            Host.Run(.1f);
            level.player.transform.position = Vector3.zero;
            Host.Run(.1f);
            // Back at the origin the A prompt is hidden, and a later tap does not start that
            // dialogue.
            Assert.False(Prompt(level, inButton.AButton).activeSelf);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(0, promptStarts);
            Assert.Empty(Host.errors);
        }
    }
}
