using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The input actions as the game reads them (InputControl.current), the UI selection, scene loads and the walking
// navigation agent of the stand-in engine.
public class UiInputSceneTests : IDisposable
{
    public UiInputSceneTests() { Host.Reset(); }

    public void Dispose() { Host.Reset(); }

    class SelectLog : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public List<string> calls = new List<string>();
        public void OnSelect(BaseEventData eventData) { calls.Add("select"); }
        public void OnDeselect(BaseEventData eventData) { calls.Add("deselect"); }
    }

    [Fact]
    public void PressingA_RaisesStartedThenPerformed_TriggeredForOneFrame_ReleaseCancels()
    {
        InputAction a = InputControl.current.Main.AButton;
        var log = new List<string>();
        a.started += c => log.Add("started " + c.phase + " " + c.started);
        a.performed += c => log.Add("performed " + c.phase + " " + c.ReadValue<float>());
        a.canceled += c => log.Add("canceled " + c.canceled);

        a.Press();
        a.Release();
        Assert.Empty(log);

        InputControl.current.Enable();
        Host.Step(1f / 60f);
        a.Press();
        Assert.Equal(new[] { "started Started True", "performed Performed 1" }, log);
        Assert.Equal(InputActionPhase.Started, a.phase);
        Host.Step(1f / 60f);
        Assert.True(a.triggered);
        Host.Step(1f / 60f);
        Assert.False(a.triggered);
        Assert.Equal(1f, a.ReadValue<float>());

        a.Release();
        Assert.Equal("canceled True", log[2]);
        Assert.Equal(InputActionPhase.Waiting, a.phase);
        Assert.Equal(0f, a.ReadValue<float>());
    }

    [Fact]
    public void MovingTheStick_ReachesEveryControlsInstance_AndSelectsTheMenuElement()
    {
        EventSystem system = new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject first = new GameObject("First");
        first.AddComponent<Button>();
        SelectLog firstLog = first.AddComponent<SelectLog>();
        GameObject second = new GameObject("Second");
        second.AddComponent<Button>();
        SelectLog secondLog = second.AddComponent<SelectLog>();
        second.AddComponent<EventSetSelectElement>();
        Host.Step(1f / 60f);
        Assert.Same(system, EventSystem.current);
        Assert.Same(second, system.currentSelectedGameObject);

        first.GetComponent<Button>().Select();
        Assert.Equal(new[] { "select" }, firstLog.calls);
        Assert.Equal(new[] { "select", "deselect" }, secondLog.calls);

        system.SetSelectedGameObject(null);
        InputAction move = InputControl.current.Main.Move;
        InputControl.current.Enable();
        var log = new List<string>();
        move.started += c => log.Add("started");
        move.performed += c => log.Add("performed " + c.ReadValue<Vector2>().x);
        move.canceled += c => log.Add("canceled");
        move.Set(new Vector2(0.5f, 0f));
        move.Set(new Vector2(1f, 0f));
        Host.Step(1f / 60f);
        Assert.Same(second, system.currentSelectedGameObject);
        move.Set(Vector2.zero);
        Assert.Equal(new[] { "started", "performed 0.5", "performed 1", "canceled" }, log);
        Assert.Equal(Vector2.zero, move.ReadValue<Vector2>());
    }

    [Fact]
    public void SubmitOnTheSelectedButton_ClicksIt()
    {
        EventSystem system = new GameObject("EventSystem").AddComponent<EventSystem>();
        Button button = new GameObject("Button").AddComponent<Button>();
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);
        button.Select();
        ExecuteEvents.Execute(system.currentSelectedGameObject, null, ExecuteEvents.submitHandler);
        button.interactable = false;
        ExecuteEvents.Execute(system.currentSelectedGameObject, null, ExecuteEvents.submitHandler);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void LoadScene_RecordsTheScene_RaisesItsEvents_AndKeepsOnlyDontDestroyOnLoad()
    {
        SceneManager.scenesInBuild.AddRange(new[] { "MainMenu", "Level01" });
        var events = new List<string>();
        SceneManager.sceneUnloaded += s => events.Add("unloaded " + s.name);
        SceneManager.sceneLoaded += (s, mode) => events.Add("loaded " + s.name + " " + s.buildIndex + " " + mode);
        GameObject kept = new GameObject("Kept");
        UnityEngine.Object.DontDestroyOnLoad(kept);
        GameObject level = new GameObject("Level");

        Host.Run(1f);
        SceneManager.LoadScene("Level01");
        SceneManager.LoadScene(0);
        Host.Step(1f / 60f);

        Assert.Equal(new[] { "unloaded ", "loaded Level01 1 Single", "unloaded Level01", "loaded MainMenu 0 Single" }, events);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(level == null);
        Assert.False(kept == null);
        Assert.True(Time.timeSinceLevelLoad < 0.1f);
    }

    [Fact]
    public void NavMeshAgent_WalksStraightToItsDestinationAtItsSpeed()
    {
        NavMeshAgent agent = new GameObject("Enemy").AddComponent<NavMeshAgent>();
        agent.speed = 2f;
        agent.SetDestination(new Vector3(4f, 0f, 0f));
        Host.Run(1f);
        Assert.Equal(2f, agent.transform.position.x, 2);
        Assert.Equal(2f, agent.remainingDistance, 2);
        Assert.Equal(2f, agent.velocity.magnitude, 2);
        Assert.True(Vector3.Dot(agent.transform.forward, Vector3.right) > 0.99f);

        agent.isStopped = true;
        Host.Run(1f);
        Assert.Equal(2f, agent.transform.position.x, 2);
        agent.isStopped = false;
        Host.Run(2f);
        Assert.Equal(4f, agent.transform.position.x, 3);
        Assert.Equal(Vector3.zero, agent.velocity);
    }
}
