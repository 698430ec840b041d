/*
 * Runs a slot-style lottery reel. On enable it lays out one cell per distinct reward in a vertical
 * column. While spinning, Update slides every cell down each frame and moves the lowest one back
 * to the top. Spin works as a two-press control: the first press spends a ticket and fills three
 * hidden result cells with the prize, and the second switches to stopping, after which Update
 * snaps the cell at _middleCellIndex onto the centre line and RoulleteEnd reveals the result cells
 * and awards the middle one. _state drives the button label, which buttons show, whether Close is
 * allowed and what Update does. Many methods return at once unless
 * SingleData<UnityCallSDK>.Instance.isPause is true.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class LotteryScreen : UIScreen
{
    /// <summary>
    /// States run STOPPED, then SPINNING, then STOPPING, then STOPPED again; ClOSED is set only by
    /// Close.
    /// </summary>
    enum RoulleteState { STOPPED, SPINNING, STOPPING, ClOSED }

    [SerializeField] UILabel _spinsLeftLabel;
    [SerializeField] GameObject _panel;
    [SerializeField] GameObject _baseCell;
    [SerializeField] GameObject _baseResultCell;
    [SerializeField] UILabel _buttonLabel;
    [SerializeField] GameObject _spinButton;
    [SerializeField] GameObject _getMoreSpinsButton;
    [SerializeField] GameObject _lotteryFX;
    [SerializeField] GameObject _rewardLabel;
    [SerializeField] AudioClip _spinSound, _stopSound;
    [SerializeField] LotteryTicketsStoreItem _lotteryStoreItem;

    /// <summary>
    /// Scales the per-frame scroll in MoveRoullete, which moves each cell Time.deltaTime *
    /// _spinSpeed * 2000, so 0.5 at 60 fps moves each cell about 16.7 units a frame.
    /// </summary>
    [SerializeField] [Range(0, 1)] float _spinSpeed;
    /// <summary>
    /// Gap between neighbouring cells; the reel pitch used everywhere is _cellHeight + _spacing.
    /// </summary>
    float _spacing = 10;

    RoulleteState _state;
    /// <summary>
    /// Reel cells are kept ordered top to bottom, and RearrangeCells keeps that order, so index
    /// _middleCellIndex always names the cell in the centre slot.
    /// </summary>
    List<GameObject> _cellList;
    /// <summary>
    /// Cells laid over the reel that show the chosen outcome once it stops; the middle one carries
    /// the awarded prize.
    /// </summary>
    GameObject _upperResultCell, _middleResultCell, _bottomResultCell;
    int _middleCellIndex;
    /// <summary>
    /// _listEndingY is the y below which the lowest reel cell is moved back to the top.
    /// </summary>
    float _listEndingY, _cellHeight;
    
    public event Action EventLotteryClosed;
    TopBarController _topBarController;

    private void UpdateButtonLabel()
    {
        if (_state == RoulleteState.STOPPED)
        {
            _buttonLabel.text = Localization.Get("LotterySpinLabel");
        }
        else if (_state == RoulleteState.SPINNING)
        {
            _buttonLabel.text = Localization.Get("LotteryStopLabel");
        }
    }

    /// <summary>
    /// Awake runs before OnEnable, so the top bar is found before OnEnable registers the back
    /// handler.
    /// </summary>
    void Awake()
    {
        _topBarController = FindObjectOfType<TopBarController>();
    }

    void OnEnable()
    {
        _topBarController.RegisterBack(BackPressed);
        
        _state = RoulleteState.STOPPED;
        UpdateButtonLabel();
        // A fresh list each time the screen is shown; OnDisable destroys the previous cells.
        _cellList = new List<GameObject>();
        // The argument is ignored; the label text and the choice of button come from
        // App.User.LotteryTickets.
        UpdateLabels(0);
        SetUpRoullete();
        DisableFX();
        // Paired with the removal in OnDisable, so the handler is not added twice across show and
        // hide cycles.
        App.User.EventLotteryTickesChanged += UpdateLabels;
        _rewardLabel.SetActive(false);
    }

    void SetUpRoullete()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        UIWidget widget = _baseCell.GetComponent<UIWidget>();

        var rewards = App.User.LotteryRewardsData.Distinct().ToList();
        int count = rewards.Count;
        // Example: 5 rewards give ceil(2.5) - 1 = 2, the exact middle; 4 rewards give ceil(2) - 1
        // = 1, the upper of the two middle cells.
        _middleCellIndex = Mathf.CeilToInt((float)count / 2) - 1; // <- get the near to half bigger list item
        // With no rewards the formula gives -1, which is clamped to 0.
        _middleCellIndex = Mathf.Max(0, _middleCellIndex);

        int j = 0;
        Vector2 size = widget.localSize;
        _cellHeight = size.y;
        Vector3 viewportPos = _panel.transform.localPosition;
        // Example with 5 rewards, the panel at y 0 and a cell height of 100: 0 - (2 + 0.5) * 100 =
        // -250.
        _listEndingY = viewportPos.y - (Mathf.Floor((float)count / 2) + 0.5f) * _cellHeight;
        // Shuffling before layout gives the reel a new order each time the screen opens.
        MyExtensions.Shuffle(rewards);
        foreach (var reward in rewards)
        {
            GameObject cell = Instantiate(_baseCell);
            cell.SetActive(true);
            cell.GetComponent<LotteryCell>().Setup(reward);
            cell.transform.SetParent(_panel.transform);
            cell.transform.localScale = Vector3.one;
            // Cell j sits (_middleCellIndex - j) pitches above minus the panel y, so cell 0 is on
            // top and the middle cell lands on the centre line; with 5 cells, height 100, spacing
            // 10 and the panel at 0, the y values run 220, 110, 0, -110, -220.
            cell.transform.localPosition = new Vector3(_panel.transform.localPosition.x,
                                                       -_panel.transform.localPosition.y  + (_middleCellIndex - j++) * (_cellHeight + _spacing),
                                                       _panel.transform.localPosition.z);
            _cellList.Add(cell);
        }

        // Result cells are built after _cellHeight is set, because their offsets depend on it.
        CreateResultCells(rewards);
    }

    void CreateResultCells(List<LotteryRewardData> lotteryPrizes)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        _upperResultCell = Instantiate(_baseResultCell);
        _middleResultCell = Instantiate(_baseResultCell);
        _bottomResultCell = Instantiate(_baseResultCell);
        _upperResultCell.SetActive(false);
        _bottomResultCell.SetActive(false);
        _middleResultCell.SetActive(false);
        _upperResultCell.transform.SetParent(_panel.transform);
        _bottomResultCell.transform.SetParent(_panel.transform);
        _middleResultCell.transform.SetParent(_panel.transform);
        _upperResultCell.transform.localScale = Vector3.one;
        _bottomResultCell.transform.localScale = Vector3.one;
        _middleResultCell.transform.localScale = Vector3.one;
        // The upper and bottom cells sit one pitch above and below the centre line, where
        // neighbouring reel cells rest after the snap in Update.
        _upperResultCell.transform.localPosition = new Vector3(_panel.transform.localPosition.x,
                                                               -_panel.transform.localPosition.y + (_cellHeight + _spacing),
                                                               _panel.transform.localPosition.z);
        _middleResultCell.transform.localPosition = new Vector3(_panel.transform.localPosition.x,
                                                                -_panel.transform.localPosition.y ,
                                                                 _panel.transform.localPosition.z);
        _bottomResultCell.transform.localPosition = new Vector3(_panel.transform.localPosition.x,
                                                                -_panel.transform.localPosition.y - (_cellHeight + _spacing),
                                                                 _panel.transform.localPosition.z);
    }

    void UpdateResultCells()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        // The prize is the entry of LotteryRewardsOrder at index CurrentLotteryPrize, or a random
        // distinct reward once that index passes the end of the order list.
        List<LotteryRewardData> lotteryPrizesFromList = App.User.LotteryRewardsData.Distinct().ToList();
        int nextReward = App.User.CurrentLotteryPrize;
        LotteryRewardData nextRewardFromOrder = null;
        if (nextReward >= App.User.LotteryRewardsOrder.Count)
        {
            nextRewardFromOrder = lotteryPrizesFromList[UnityEngine.Random.Range(0, lotteryPrizesFromList.Count)];
        }
        else
        {
            nextRewardFromOrder = App.User.LotteryRewardsOrder[nextReward];
        }

        _middleResultCell.GetComponent<LotteryCell>().Setup(nextRewardFromOrder);
        // Removing the prize and then the second pick keeps the neighbours different from each
        // other; with fewer than three distinct rewards the list empties, Random.Range(0, 0)
        // returns 0, and indexing the empty list throws.
        lotteryPrizesFromList.Remove(nextRewardFromOrder);
        var secondPrize = lotteryPrizesFromList[UnityEngine.Random.Range(0, lotteryPrizesFromList.Count)];
        lotteryPrizesFromList.Remove(secondPrize);
        var thirdPrize = lotteryPrizesFromList[UnityEngine.Random.Range(0, lotteryPrizesFromList.Count)];
        _upperResultCell.GetComponent<LotteryCell>().Setup(secondPrize);
        _bottomResultCell.GetComponent<LotteryCell>().Setup(thirdPrize);
    }

    void ShowResultCells(bool show)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        _upperResultCell.SetActive(show);
        _bottomResultCell.SetActive(show);
        _middleResultCell.SetActive(show);
    }

    void ClearRoullete()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        foreach (GameObject cell in _cellList)
        {
            // Unity carries out Destroy at the end of the frame, but the list is cleared at once
            // so nothing iterates the doomed cells.
            Destroy(cell);
        }

        _cellList.Clear();
        Destroy(_upperResultCell);
        Destroy(_middleResultCell);
        Destroy(_bottomResultCell);
        // Clearing the references lets the next SetUpRoullete build new result cells from scratch.
        _upperResultCell = _middleResultCell = _bottomResultCell = null;
    }

    void OnDisable()
    {
        ClearRoullete();
        _topBarController.UnregisterBack(BackPressed);
        
        // App.User is touched only while the App singleton reports IsValid.
        if (BRIBEVEL.Singleton<App>.IsValid)
            App.User.EventLotteryTickesChanged -= UpdateLabels;
    }

    void UpdateLabels(int total)
    {
        _spinsLeftLabel.text = Localization.Get("LotterySpinsLeftLabel") + App.User.LotteryTickets;

        // The spin button stays visible during a spin even with zero tickets, because the same
        // button is pressed again to stop the reel.
        if (App.User.LotteryTickets > 0 || _state == RoulleteState.SPINNING)
        {
            _spinButton.SetActive(true);
            _getMoreSpinsButton.SetActive(false);
            _spinsLeftLabel.color = new Color(254f / 255f, 102f / 255f, 0 / 255f);
        }
        else
        {
            _spinButton.SetActive(false);
            _getMoreSpinsButton.SetActive(true);
            _spinsLeftLabel.color = new Color(65f / 255f, 206f / 255f, 102f / 255f);
        }
    }

    public void Close()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        // Closing is refused while the reel moves, so the screen cannot hide before RoulleteEnd
        // awards the prize.
        if (_state != RoulleteState.SPINNING && _state != RoulleteState.STOPPING)
        {
            _state = RoulleteState.ClOSED;
            Hide();
            if (EventLotteryClosed != null)
                EventLotteryClosed();
        }
    }

    public void Spin()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        if (_state == RoulleteState.STOPPED)
        {
            if (App.User.LotteryTickets > 0)
            {
                // The result cells are hidden and refilled for the new prize before the spin
                // starts, and StopCellAnimations stops any animation still running on reel or
                // result cells.
                ShowResultCells(false);
                UpdateResultCells();
                StopCellAnimations();
                _state = RoulleteState.SPINNING;
                UpdateButtonLabel();
                // The ticket is spent when the spin starts, not when the prize is awarded.
                App.User.LotteryTickets--;
                GetComponent<AudioSource>().clip = _spinSound;
                GetComponent<AudioSource>().loop = true;
                GetComponent<AudioSource>().Play();
            }
        }
        else if (_state == RoulleteState.SPINNING)
        {
            // The second press only marks STOPPING; Update stops the reel on a later frame.
            _state = RoulleteState.STOPPING;
            _lotteryFX.SetActive(true);
            // Invoke takes method names as strings, so renaming DisableFX or EnableSpinButton
            // breaks these two-second timers without a compile error.
            Invoke("DisableFX", 2);
            // Disabling the button for two seconds blocks a new Spin press right after the stop.
            _spinButton.GetComponent<UIButton>().enabled = false;
            Invoke("EnableSpinButton", 2);
        }
    }

    void EnableSpinButton()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        _spinButton.GetComponent<UIButton>().enabled = true;
    }

    public void PurchaseSpins()
    {
        // Both branches below start the purchase; the first call also stores 1 under this
        // preference key.
        string purchaseSpinpKey = "hasShownPurchaseSpinMsg";
        int count = PlayerPrefs.GetInt(purchaseSpinpKey, 0);
        if (count <= 0)
        {
            PlayerPrefs.SetInt(purchaseSpinpKey, 1);
            StartSpinsPurchase();
        }
        else
        {
            StartSpinsPurchase();
        }
    }

    void StartSpinsPurchase()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        // The callback applies one unit of the ticket store item and then runs
        // RemoveSpinsCallback.
        SingleData<UnityCallSDK>.Instance.Cloth(() =>
        {
            _lotteryStoreItem.Apply(1);
            RemoveSpinsCallback();
        });
    }

    void RemoveSpinsCallback()
    {
        // Detaches StartSpinsPurchase and this method from the info popup's events; removing a
        // handler that was never added has no effect on a C# event.
        InfoPopupScreen screen = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        screen.EventButtonPressed -= StartSpinsPurchase;
        screen.EventCancelPressed -= RemoveSpinsCallback;
    }
    
    void Update()
    {
        if (_state == RoulleteState.SPINNING)
        {
            MoveRoullete();
            // Checked after moving, so the lowest cell is recycled on the frame it crosses
            // _listEndingY, and at most one cell per frame.
            if (_cellList[_cellList.Count - 1].transform.localPosition.y < _listEndingY)
            {
                RearrangeCells();
            }
        }
        else if (_state == RoulleteState.STOPPING)
        {
            // Cells are laid out with the centre slot at minus the panel y, so this sum is how far
            // the middle-index cell sits above the centre line; it turns positive once a recycle
            // rotates the list, or if that cell is already above centre.
            float deltaY = _cellList[_middleCellIndex].transform.localPosition.y + _panel.transform.localPosition.y;
            if (deltaY > 0)
            {
                // Shifting every cell down by deltaY puts that cell exactly on the centre line;
                // for example, a cell 30 units above centre moves all cells down 30.
                MoveRoullete(deltaY);
                _state = RoulleteState.STOPPED;
                GetComponent<AudioSource>().Stop();
                UpdateButtonLabel();
                RoulleteEnd();
            }
            else
            {
                MoveRoullete();
                // The lowest cell is recycled only once it passes the threshold, as while spinning.
                if (_cellList[_cellList.Count - 1].transform.localPosition.y < _listEndingY)
                {
                    RearrangeCells();
                }
            }
        }
    }

    void RearrangeCells()
    {
        //pull last cell element and swap it with positon of first one
        GameObject cellNeedRearrange = _cellList[_cellList.Count - 1];
        // The recycled cell is placed one pitch above the current top cell and moved to the front
        // of the list, so the list stays sorted top to bottom.
        GameObject shifter = _cellList[0];
        cellNeedRearrange.transform.localPosition = new Vector3(cellNeedRearrange.transform.localPosition.x,
                                                      shifter.transform.localPosition.y  + (_cellHeight + _spacing),
                                                      cellNeedRearrange.transform.localPosition.z);
        _cellList.Remove(cellNeedRearrange);
        _cellList.Insert(0, cellNeedRearrange);
    }

    void RoulleteEnd()
    {
        // The revealed result cells, not the reel, decide the win: the middle one awards the
        // reward chosen in UpdateResultCells.
        ShowResultCells(true);
        var lotteryCell = _middleResultCell.GetComponent<LotteryCell>();
        lotteryCell.Animate();
        lotteryCell.Award();
        GetComponent<AudioSource>().loop = false;
        GetComponent<AudioSource>().PlayOneShot(_stopSound);
        ShowRewardDescription(lotteryCell.Name);
        // Advancing the counter makes the next spin take the next entry of LotteryRewardsOrder;
        // the game is saved right after the award.
        App.User.CurrentLotteryPrize += 1;
        App.SaveGame(null);
        UpdateLabels(0);
    }

    void ShowRewardDescription(string rewardName)
    {
        _rewardLabel.GetComponent<UILabel>().text = Localization.Get("LotteryRewardLabel") + "\n" + rewardName;
        // Each tweener is rewound before it plays, so the label animation restarts on every win.
        foreach (UITweener tweener in _rewardLabel.GetComponents<UITweener>())
        {
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }
        _rewardLabel.SetActive(true);
    }

    public void OnRewardDescriptionEnd()
    {
        _rewardLabel.SetActive(false);
    }

    void MoveRoullete()
    {
        foreach (GameObject cell in _cellList)
        {
            cell.transform.localPosition = new Vector3(cell.transform.localPosition.x,
                                                       cell.transform.localPosition.y - Time.deltaTime * _spinSpeed * 2000,
                                                       cell.transform.localPosition.z);
        }
    }

    /// <summary>
    /// This overload shifts every cell by an exact amount and is used for the final snap.
    /// </summary>
    void MoveRoullete(float dy)
    {
        foreach (GameObject cell in _cellList)
        {
            cell.transform.localPosition = new Vector3(cell.transform.localPosition.x,
                                                       cell.transform.localPosition.y - dy,
                                                       cell.transform.localPosition.z);
        }
    }

    void DisableFX()
    {
        _lotteryFX.SetActive(false);
    }

    void StopCellAnimations()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        foreach (GameObject cell in _cellList)
        {
            cell.GetComponent<LotteryCell>().StopAnimations();
        }
        // Result cells are included so the animation from a previous win stops too.
        _middleResultCell.GetComponent<LotteryCell>().StopAnimations();
        _bottomResultCell.GetComponent<LotteryCell>().StopAnimations();
        _upperResultCell.GetComponent<LotteryCell>().StopAnimations();
    }

    public void BackPressed()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        // Back closes the lottery only when no info popup is active.
        if (!FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>().IsActive())
        {
            Close();
        }
    }
}
