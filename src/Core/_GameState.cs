// State of GameMaster; play (normal play) is the default
public enum _GameState
{
    play,
    secPlayer,
    cutscene,
    pause,
    options,
    gameover,
    finished,
    sceneTransition,
    skinChanger
}
