/// <summary>
/// Chooses and shows tips for an ITipView. OnRefresh fetches a tip, passes it to the view's title
/// and text setters, then runs the entry transition, while Hide only runs the exit transition. At a
/// score of 15 or more a goal is tried first, and a null goal falls back to a hint. A score of 14
/// always shows a hint. The short constructor wires in the game's singletons.
/// </summary>
public class TipsController
{
    public const double HINT_THRESHOLD = 15;

    private ITipService _hintService;
    private ITipService _goalService;

    private ITipView _view;

    private IScore _scoreService;

    public TipsController(ITipView view) : this(view, new HintService(), new GoalService(StatsManager.instance, XPManager.Instance, GoodsManager.Instance), GameLoop.Instance)
    {

    }

    public TipsController(ITipView view, ITipService hintService, ITipService goalService, IScore scoreService)
    {
        _view = view;
        _hintService = hintService;
        _goalService = goalService;
        _scoreService = scoreService;
    }

    public void OnStart()
    {
    }

    public void OnRefresh()
    {
       Tip tip = GetTip();

        _view.SetTipTitle(tip);
        _view.SetTipText(tip);

        _view.TransitionIn();
    }

    public void Hide()
    {
        _view.TransitionOut();
    }

    private Tip GetTip()
    {
        Tip tip = null;
        if (_scoreService.Score >= HINT_THRESHOLD)
        {
            tip = _goalService.GetTip();    
        }

        return tip ?? _hintService.GetTip();
    }
}
