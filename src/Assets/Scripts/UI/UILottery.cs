/*
 * Runs a three-digit symbol lottery. StartLottery opens a bet panel where a stick-polling
 * coroutine moves a highlight across positions and cycles each position's symbol, with the bet
 * kept as a decimal number holding one digit per position. The first A press opens a confirm panel
 * and the second saves the bet and coins and calls the caller back, while B backs out of
 * confirming. The draw is made once in Start; ShowResults later compares it digit by digit with
 * the saved bet, and CloseResults pays the prize for the number of matches. A shared cooldown
 * timestamp stops one press from acting twice across panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine;

public class UILottery : Singleton<UILottery> {
    /// <summary>
    /// One Image per bet position; the list index is also the power of ten of that position's digit
    /// in betNumber.
    /// </summary>
    [SerializeField] private List<Image> symbolsContainer = new List<Image>();
    /// <summary>
    /// A symbol code is an index into this list and is stored as one decimal digit of the bet.
    /// </summary>
    [SerializeField] private List<Sprite> symbolsList = new List<Sprite>();
    [SerializeField] private List<Image> resultsContainer = new List<Image>();
    [SerializeField] private List<Image> betContainer = new List<Image>();
    /// <summary>
    /// Paid in CloseResults: firstPrize for three matching positions, secondPrize for two,
    /// thirdPrize for one.
    /// </summary>
    [Header("•Prizes"), SerializeField] int firstPrize = 1000;
    [SerializeField] int secondPrize = 200, thirdPrize = 50;

    [Header("•Lottery Panel"), SerializeField] GameObject panelBet;
    [SerializeField] GameObject panelConfirm;
    [SerializeField] Transform highlight;

    [Header("•Results Panel"), SerializeField] GameObject panelResults;
    [SerializeField] Text congratsText;

    /// <summary>
    /// Handle of the running InputManager loop, kept so reopening or showing results can stop it.
    /// </summary>
    private Coroutine co;
    /// <summary>
    /// Latch so a held stick makes only one step; cleared when the stick returns near center.
    /// </summary>
    private bool changedPosition;
    /// <summary>
    /// nextAction is the earliest Time.time at which another press is accepted; each accepted
    /// action pushes it cooldown seconds ahead.
    /// </summary>
    private float cooldown = .7f, nextAction;
    /// <summary>
    /// betNumber holds codes as decimal digits, e.g. codes 2, 0, 3 at positions 0, 1, 2 give 302;
    /// sortedNumber uses the same form.
    /// </summary>
    private int actualSymbol, sortedNumber, betNumber;
    /// <summary>
    /// Counted by SetupResultAndBet and read again by CloseResults to choose the prize.
    /// </summary>
    private int hits;
    private bool confirmScreen;
    private Action callback;
    private Action<int> callbackInt;

    private void Awake() {
        main = this;
    }
    /// <summary>
    /// The draw happens once here, so it sees whatever bet was saved when this object started.
    /// </summary>
    void Start() {
        //Sorteamos el numero de la loteria 
        sortedNumber = SortLottery();
    }

    /// <summary>
    /// Resets the bet to 0 and every position to the first sprite, so the shown symbols match
    /// betNumber before editing starts.
    /// </summary>
    public void StartLottery(Action _callback) {
        callback = _callback;
        highlight.gameObject.SetActive(true);
        betNumber = 0;
        for (int i = 0, count = symbolsContainer.Count; i < count; i++) {
            symbolsContainer[i].sprite = symbolsList[0];
        }
        ShowPanel(true);
    }

    #region LotteryStuff

    void ShowPanel(bool value) {
        GameMaster.main.StaticPlayer = value;
        // Set a short time after entering the panel to avoid any problems with
        // the confirm from whatever panel called this screen, being confirmed here instantly
        nextAction = Time.time + cooldown;
        if (value) {
            panelConfirm.SetActive(false);
            confirmScreen = false;
            // The highlight starts at position 2, the hundreds digit.
            actualSymbol = 2;
            PlaceHighlight();
            panelBet.SetActive(true);
            if (co != null) {
                StopCoroutine(co);
            }
            co = StartCoroutine(InputManager());
            // Handlers are added on open and removed on close, so A and B only act while the bet
            // panel is up.
            InputControl.current.Main.AButton.performed += SubmitAction;
            InputControl.current.Main.BButton.performed += CancelAction;
        } else {
            panelBet.GetComponent<Animator>().SetTrigger("exit");
            if (co != null) {
                StopCoroutine(co);
            }
            InputControl.current.Main.AButton.performed -= SubmitAction;
            InputControl.current.Main.BButton.performed -= CancelAction;
        }
    }

    /// <summary>
    /// Saves coins, bet and the has-bet flag, adds the level id when it is 0 or more, then closes
    /// the panel before calling back so the handlers are already unhooked.
    /// </summary>
    void SaveAndFinish() {
        GameMaster.main.LocalGameData.spks = GameMaster.main.Coins;
        GameMaster.main.LocalGameData.betnum = betNumber;
        GameMaster.main.LocalGameData.hasbet = true;
        if (GameMaster.main.levelId >= 0) {
            GameMaster.main.LocalGameData.betIds.Add(GameMaster.main.levelId);
        }
        GameMaster.main.SaveGameData();
        ShowPanel(false);

        if (callback != null) {
            callback();
        }
    }

    /// <summary>
    /// Wraps at both ends first: with three positions, -1 becomes 2 and 3 becomes 0.
    /// </summary>
    void PlaceHighlight() {
        if (actualSymbol >= symbolsContainer.Count) {
            actualSymbol = 0;
        } else if (actualSymbol < 0) {
            actualSymbol = symbolsContainer.Count - 1;
        }

        Vector3 newPos = symbolsContainer[actualSymbol].transform.position;
        highlight.position = newPos;
    }

    /// <summary>
    /// Rewrites one digit in place. Example: betNumber 213, actualSymbol 1, value 1: toGet is 10,
    /// the digit is (213 % 100) / 10 = 1, removing it leaves 203, and adding the new code 2 gives
    /// 223. A code past either end of symbolsList wraps around.
    /// </summary>
    void ChangeSymbol(int value) {
        int toGet = (int) Mathf.Pow(10, actualSymbol);
        int symbolCode = Mathf.FloorToInt((betNumber % (toGet * 10)) / toGet);
        betNumber -= symbolCode * toGet;

        symbolCode += value;
        if (symbolCode >= symbolsList.Count) {
            symbolCode = 0;
        } else if (symbolCode < 0) {
            symbolCode = symbolsList.Count - 1;
        }

        symbolsContainer[actualSymbol].sprite = symbolsList[symbolCode];
        betNumber += symbolCode * toGet;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Two-step confirm: the first accepted press shows the confirm panel and hides the highlight,
    /// the second saves.
    /// </summary>
    void SubmitAction(InputAction.CallbackContext callback) {
        if (nextAction > Time.time) return;
        nextAction = Time.time + cooldown;

        if (confirmScreen) {
            SaveAndFinish();
        } else {
            panelConfirm.SetActive(true);
            confirmScreen = true;
            highlight.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only acts on the confirm screen, returning to bet editing.
    /// </summary>
    void CancelAction(InputAction.CallbackContext callback) {
        if (!confirmScreen) return;
        if (nextAction > Time.time) return;
        nextAction = Time.time + cooldown;
        panelConfirm.GetComponent<Animator>().SetTrigger("exit");
        confirmScreen = false;
        highlight.gameObject.SetActive(true);
    }
    /// <summary>
    /// Unhooks itself first, so one press closes the results once.
    /// </summary>
    void CloseResultsAction(InputAction.CallbackContext callback) {
        if (nextAction > Time.time) return;
        nextAction = Time.time + cooldown;
        InputControl.current.Main.AButton.performed -= CloseResultsAction;
        CloseResults();
    }

    #endregion

    /// <summary>
    /// Polls the stick each frame. Past 0.75 on an axis it takes one step: right lowers the
    /// position index, left raises it, up and down cycle the symbol, and both axes can step in the
    /// same frame. After a step nothing moves until the squared length drops under 0.25 (length
    /// under 0.5), which clears the latch.
    /// </summary>
    IEnumerator InputManager() {
        nextAction = Time.time + cooldown;
        while (true) {
            Vector2 input = InputControl.current.Main.Move.ReadValue<Vector2>();

            if (!changedPosition && !confirmScreen) {
                if (input.x > 0.75f) {
                    changedPosition = true;
                    actualSymbol--;
                    PlaceHighlight();
                } else if (input.x < -0.75f) {
                    changedPosition = true;
                    actualSymbol++;
                    PlaceHighlight();
                }

                if (input.y > 0.75f) {
                    changedPosition = true;
                    ChangeSymbol(1);
                } else if (input.y < -0.75f) {
                    changedPosition = true;
                    ChangeSymbol(-1);
                }
            } else if (input.sqrMagnitude < 0.25f) {
                changedPosition = false;
            }

            yield return null;
        }
    }

    #region LotteryResults

    /// <summary>
    /// Counts matches and fills the icons, then clears the has-bet flag and saves at once; the
    /// prize is only paid in CloseResults.
    /// </summary>
    public void ShowResults(Action<int> _callback) {
        GameMaster.main.StaticPlayer = true;
        callbackInt = _callback;

        // Must start at 0 because SetupResultAndBet only increments it.
        hits = 0;
        // Load the number bet
        betNumber = GameMaster.main.LocalGameData.betnum;
        SetupResultAndBet(sortedNumber);
        panelResults.SetActive(true);
        nextAction = Time.time + cooldown;

        // Delete the data in the local participant
        GameMaster.main.LocalGameData.hasbet = false;
        GameMaster.main.SaveGameData();

        if (co != null) {
            StopCoroutine(co);
        }
        InputControl.current.Main.AButton.performed += CloseResultsAction;
    }

    /// <summary>
    /// Builds three random digits from 0 to 3, e.g. 2, 0, 3 give 302. With a saved bet, a random
    /// position 0 to 2 of the bet is read and written into the draw through the Utils helpers.
    /// </summary>
    int SortLottery() {
        int number = 0;
        for (int i = 0; i < 3; i++) {
            int digit = UnityEngine.Random.Range(0, 4);
            number += (int) Mathf.Pow(10, i) * digit;
        }
        if (GameMaster.main.LocalGameData.hasbet) {
            // Better chances for the player's actual betDigit
            int betNumber = GameMaster.main.LocalGameData.betnum;
            // Get the digit position of the betdigit
            int digitPosBet = UnityEngine.Random.Range(0, 3);
            int digit = Utils.GetIntDigitAt(betNumber, digitPosBet);
            number = Utils.ChangeDigitAtIndex(number, digit, digitPosBet);
        }
        return number;
    }

    /// <summary>
    /// Tints a matching bet icon green and the others white, then picks the message from the match
    /// count.
    /// </summary>
    private void SetupResultAndBet(int sortedNumber) {
        int resultDigit = 0, betDigit = 0;
        for (int i = 0; i < 3; i++) {
            resultDigit = Utils.GetIntDigitAt(sortedNumber, i);
            betDigit = Utils.GetIntDigitAt(betNumber, i);
            resultsContainer[i].sprite = symbolsList[resultDigit];
            betContainer[i].sprite = symbolsList[betDigit];
            if (resultDigit == betDigit) {
                betContainer[i].color = Color.green;
                hits++;
            } else {
                betContainer[i].color = Color.white;
            }
        }

        if (hits == 0) {
            congratsText.text = Lang.GetString("lottery_fail");
        } else if (hits == 1) {
            congratsText.text = Lang.GetString("lottery_third_prize");
        } else if (hits == 2) {
            congratsText.text = Lang.GetString("lottery_second_prize");
        } else if (hits == 3) {
            congratsText.text = Lang.GetString("lottery_first_prize");
        }
    }

    /// <summary>
    /// Pays the prize for hits, saves the coin total even with no prize, reports hits to the
    /// ShowResults caller, then zeroes hits.
    /// </summary>
    public void CloseResults() {
        panelResults.GetComponent<Animator>().SetTrigger("exit");
        if (co != null) {
            StopCoroutine(co);
        }

        GameMaster.main.StaticPlayer = false;
        if (hits == 1) {
            GameMaster.main.AddCoins(thirdPrize);
        } else if (hits == 2) {
            GameMaster.main.AddCoins(secondPrize);
        } else if (hits == 3) {
            GameMaster.main.AddCoins(firstPrize);
        }
        // Save the coins anyway
        GameMaster.main.LocalGameData.spks = GameMaster.main.Coins;
        GameMaster.main.SaveGameData();
        if (callbackInt != null) {
            callbackInt(hits);
        }
        hits = 0;
    }

    #endregion
}
