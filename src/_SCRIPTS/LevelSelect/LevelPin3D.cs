using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Pin de un nivel en el mapa: se muestra terminado (con sus baldosas y piezas) o nuevo, y con el jugador encima
/// muestra el nombre del nivel para entrar en su escena.
/// </summary>
[RequireComponent(typeof(Collider))]
public class LevelPin3D : MonoBehaviour {

    [Header("•Level")]
    public string sceneName;
    [SerializeField] private string levelName;
    [SerializeField] private Transform playerPoint;

    [Header("•Pin Objects")]
    [SerializeField] private GameObject pinObject;
    [SerializeField] private GameObject newLevelObject;
    [SerializeField] private GameObject finishedObject;
    [SerializeField] private GameObject[] tiles = new GameObject[0];
    [SerializeField] private GameObject[] pieces = new GameObject[0];

    [Header("•New Level")]
    [SerializeField] private TrackDissolver track;
    [SerializeField] private float revealDelay = 0.5f;
    [SerializeField] private float revealTime = 2f;
    [SerializeField] private ParticleSystem fxAppear;
    [SerializeField] private ParticleSystem fxFinished;

    bool isActive;

    /// <summary>
    /// Oculta todo lo que muestra el pin.
    /// </summary>
    public void DisableAll() {
        newLevelObject.SetActive(false);
        finishedObject.SetActive(false);

        foreach (GameObject tile in tiles)
            tile.SetActive(false);

        foreach (GameObject piece in pieces)
            piece.SetActive(false);

        if (track != null)
            track.HideTrack();
    }

    public void HidePinObject() {
        pinObject.SetActive(false);
    }

    public void ShowPinObject() {
        pinObject.SetActive(true);
    }

    /// <summary>
    /// Coloca al jugador sobre el pin.
    /// </summary>
    public void PlacePlayer() {
        Transform player = LevelSelectManager.main.player.transform;
        player.position = playerPoint.position;
        player.rotation = playerPoint.rotation;
    }

    /// <summary>
    /// Nivel terminado: baldosas encontradas (un bit por baldosa) y tantas piezas como se encontraron.
    /// </summary>
    public void SetupOpenedLevel(LevelData levelData, bool isLastOpened) {
        ShowPinObject();
        finishedObject.SetActive(true);

        for (int i = 0; i < tiles.Length; i++)
            tiles[i].SetActive((levelData.tiles & (1u << i)) != 0);

        int piecesFound = levelData.pieces.BitCount();
        for (int i = 0; i < pieces.Length; i++)
            pieces[i].SetActive(i < piecesFound);

        if (track != null)
            track.SetRevealed();

        // recién terminado
        if (isLastOpened && fxFinished != null)
            fxFinished.Play();
    }

    /// <summary>
    /// Nivel abierto sin terminar; si es nuevo aparece con su camino animado. Llama a callback cuando está listo.
    /// </summary>
    public void SetupNewLevel(bool isNew, Action callback) {
        newLevelObject.SetActive(true);

        if (!isNew) {
            ShowPinObject();
            if (track != null)
                track.SetRevealed();
            callback();
            return;
        }

        StartCoroutine(RevealLevel(callback));
    }

    IEnumerator RevealLevel(Action callback) {
        HidePinObject();
        if (track != null)
            track.HideTrack();

        yield return new WaitForSeconds(revealDelay);

        if (track != null)
            track.RevealTrack();

        yield return new WaitForSeconds(revealTime);

        ShowPinObject();
        if (fxAppear != null)
            fxAppear.Play();

        callback();
    }

    private void OnTriggerEnter(Collider other) {
        if (!other.CompareTag("Player") || isActive || !pinObject.activeSelf)
            return;

        isActive = true;
        LevelSelectManager.main.ShowLevelName(Lang.GetString(levelName), this);
    }

    private void OnTriggerExit(Collider other) {
        if (!other.CompareTag("Player") || !isActive)
            return;

        isActive = false;
        LevelSelectManager.main.HideLevelName();
    }
}
