/*
 * Turns a ScrollRect into a horizontal pager whose pages are each one viewport wide. AddPage
 * widens the content and places each new page beside the last. Update watches touch or mouse
 * input: while it is held, any running snap is stopped and the drag start is recorded; on release,
 * SnapOnDragEnd picks a page from drag speed and ScrollToPage animates there by coroutine. The
 * dots, the prev/next buttons and a signal giving the fractional page position all read the same
 * scroll state.
 */
using System.Collections;
using UnityEngine;
using Alsanor.Signals;
using alsanor.spiritbubbles;
using alsanor.switchcraft;
using UnityEngine.UI;

public class Pagination : MonoBehaviour
{
    #region public members

    public ScrollRect scrollRect;
    public PaginationDots dots;

    public Signal<float> CurrentPageIndexSignal
    {
        get
        {
            return _currentPageIndexSignal;
        }
    }

    #endregion

    #region private members

    const float DEFAULT_SNAP_TIME = 0.25f;

    int _numPages = 0;
    Coroutine _snapRoutine = null;

    /// <summary>
    /// Page of the latest snap; the prev/next buttons step from it, so quick clicks keep advancing
    /// before the animation ends.
    /// </summary>
    int _currentTargetPage;

    // for detecting user dragging
    bool _isDragging = false;
    /// <summary>
    /// Set on the first frame of a press; SnapOnDragEnd compares against them to measure drag
    /// speed.
    /// </summary>
    float _dragStartTime;
    float _dragStartNormalizedPosition;
    int _dragStartPage;

    Signal<float> _currentPageIndexSignal = new Signal<float>();

    #endregion

    #region Unity

    void Awake()
    {
        if (dots != null && dots.prevButton)
        {
            dots.prevButton.AddClickListener(() => 
            {
                ScrollToPage(_currentTargetPage - 1);
            }, 0.1f);
        }

        if (dots != null && dots.nextButton)
        {
            dots.nextButton.AddClickListener(() => 
                {
                    ScrollToPage(_currentTargetPage + 1);
                }, 0.1f);
        }
    }

    #endregion

    #region API

    public void AddPage(Transform pageTransform)
    {
        _numPages++;

        // resize content
        Vector2 pageSize = scrollRect.viewport.rect.size;
        // Content width grows by one viewport per page, e.g. a 1080-wide viewport with 3 pages
        // gives 3240.
        float newWidth = pageSize.x * _numPages;

        scrollRect.content.sizeDelta = new Vector2(newWidth, scrollRect.content.sizeDelta.y);

        // set page size and position
        RectTransform pageRectTransform = pageTransform as RectTransform;
        pageRectTransform.SetParent(scrollRect.content, false);

        // The new page sits at index (_numPages - 1), so its x is that index times the page width.
        pageRectTransform.anchoredPosition = new Vector2(pageSize.x * (_numPages - 1), 0);
        pageRectTransform.sizeDelta = pageSize;

        if (dots)
        {
            dots.EnsureNumberOfDots(_numPages);
        }
    }

    #endregion

    #region Private methods

    void Update()
    {
        bool shouldBeDragging = Input.touchCount > 0 || Input.GetMouseButton (button: 0);
        bool isScrollingBlocked = BlockInputEngine.IsAnyBlockInputEngineLocked();

        if(shouldBeDragging && !isScrollingBlocked)
        {
            // Start values are taken only on the first held frame, not each frame.
            if(!_isDragging)
            {
                _dragStartTime = Time.time;
                _dragStartNormalizedPosition = scrollRect.normalizedPosition.x;
                _dragStartPage = GetCurrentPage();
            }
            _isDragging = true;

            // abort snapping while dragging
            if(null != _snapRoutine)
            {
                StopCoroutine(_snapRoutine);
                _snapRoutine = null;
            }
        }
        else if(_isDragging)
        {
            _isDragging = false;
            SnapOnDragEnd();  
        }

        UpdateDots();
        // Sends a fractional page index, e.g. 3 pages at normalized 0.75 gives 1.5.
        _currentPageIndexSignal.Dispatch(scrollRect.normalizedPosition.x * (_numPages - 1));
    }

    void UpdateDots()
    {
        // The page count check keeps PositionToPage from clamping against -1.
        if (null != dots && _numPages > 0)
        {
            dots.SetActiveIndex(GetCurrentPage());
        }
    }

    int GetCurrentPage()
    {
        return PositionToPage(scrollRect.normalizedPosition.x);
    }

    int PositionToPage(float position)
    {
        // Rounds to the nearest page, e.g. 5 pages at 0.6 gives 2.4, so page 2.
        return Mathf.Clamp(Mathf.RoundToInt(position * (_numPages - 1)), 0, _numPages - 1);
    }

    void SnapOnDragEnd()
    {
        // get current page and fall back if we don't want to move after this
        int selectedPage = GetCurrentPage();

        // snap distance
        float snapDistanceRatio = (1.0f / _numPages);
        // Speed threshold in normalized units per second: one fifth of one page's share, e.g. 0.05
        // with 4 pages.
        float snapDistance = (snapDistanceRatio) / 5;

        // drag speed
        float deltaStepTime = (Time.time - _dragStartTime );
        float dragDistanceNormalizaed = scrollRect.normalizedPosition.x - _dragStartNormalizedPosition;

        float dragSpeed = dragDistanceNormalizaed / deltaStepTime;

        // if dragspeed is over snap distance we should snap next in drag direction
        if (Mathf.Abs (dragSpeed) > snapDistance)
        {
            // A fast flick moves one page from the drag's start page in its direction, e.g. 0.1
            // over 0.5 s gives 0.2 > 0.05; ScrollToPage clamps the result.
            selectedPage = (int) (_dragStartPage + Mathf.Sign (dragSpeed));
        }

        ScrollToPage(selectedPage);
    }

    public Coroutine ScrollToPage(int targetPage, float snapTimeOverride = 0f)
    {
        // Out-of-range requests from the buttons or flicks stop at the first or last page.
        targetPage = Mathf.Clamp(targetPage, 0, _numPages - 1);

        if (null != _snapRoutine) {
            StopCoroutine (_snapRoutine);
        }

        // Any running snap is stopped above so only one coroutine moves the ScrollRect.
        _currentTargetPage = targetPage;
        _snapRoutine = StartCoroutine (SnapToPageRoutine (targetPage, snapTimeOverride));
        return _snapRoutine;
    }

    public void ScrollToPageNoAnimation(int targetPage)
    {
        scrollRect.normalizedPosition = CalculateTargetPosition(targetPage);
        UpdateDots();
    }

    IEnumerator SnapToPageRoutine(int targetPage, float snapTimeOverride)
    {
        // values for lerping
        Vector2 origin = scrollRect.normalizedPosition;
        Vector2 target = CalculateTargetPosition (targetPage);

        // An override of zero or less falls back to 0.25 seconds.
        float snapTime = snapTimeOverride > 0f ? snapTimeOverride : DEFAULT_SNAP_TIME;

        // timer for lerping
        float time = 0;

        // how long we are allowed to run
        bool running = true;

        while (running) 
        {
            // advance time
            time +=  Time.deltaTime;

            // interpolate position
            float lerpParam = Mathf.SmoothStep(0, 1.0f, time / snapTime);
            scrollRect.normalizedPosition = Vector2.Lerp (origin, target, lerpParam);

            // kill routine if time is running out
            if (time >= snapTime) {
                running = false;
            }

            yield return null;
        }

        // Cleared so Update and ScrollToPage know no snap is running.
        _snapRoutine = null;
    }

    Vector2 CalculateTargetPosition(int targetPage)
    {
        // Page index over the last index, e.g. page 2 of 4 gives 0.667; with one page or none it
        // stays 0 to avoid dividing by zero.
        float activeX = _numPages > 1 ? Mathf.Clamp01(targetPage / (float)(_numPages - 1)) : 0f;

        return new Vector2(activeX, 0);
    }

    #endregion
}
