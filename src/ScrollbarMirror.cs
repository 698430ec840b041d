/*
 * Shows one page icon per scrollbar step in a row and moves a selector icon to the step nearest
 * the scrollbar's value. Start clones the template once per step, laying the copies out left to
 * right. Update springs the selector to a new icon only when the rounded step changes.
 */
using UnityEngine;

public class ScrollbarMirror : MonoBehaviour {
    [SerializeField]
    private UIScrollBar _scrollbar;
    [SerializeField]
    private GameObject _pageIcon;
    [SerializeField]
    private GameObject _selectorIcon;

    private int _pages;
    private int _currentIdx;

    private Transform[] _icons;

    /// <summary>
    /// Builds one icon per scrollbar step, and needs at least one step. Icons are placed at scale
    /// one, so item width is the collider width.
    /// </summary>
    void Start () 
    {
        _pages = _scrollbar.numberOfSteps;
        _icons = new Transform[_pages];
        // The template is active only while its collider width is read, then hidden so that only
        // its copies show.
        _pageIcon.SetActive(true);

        float itemWidth = _pageIcon.GetComponent<BoxCollider2D>().size.x;

        _pageIcon.SetActive(false);

        float totalWidth = itemWidth*_pages;

        // Three icons of width 20 start at -20, giving -20, 0 and 20; four start at -40, giving
        // -40, -20, 0 and 20.
        float xPos = -(totalWidth/2-itemWidth/2*(_pages%2));

        for(int i=0; i<_pages; ++i)
        {
            _icons[i] = InstantiateListItem(ref xPos, _pageIcon, transform).transform;
        }

        // The selector starts on icon 0, matching the initial _currentIdx of 0, so Update moves
        // nothing until the step changes.
        _selectorIcon.transform.localPosition = _icons[0].localPosition;
    }

    void Update () 
    {
        // Example: 5 pages at value 0.6 gives round(2.4) = 2.
        int step = Mathf.RoundToInt((_pages-1) * _scrollbar.value);

        if (step != _currentIdx) {
            _currentIdx = step;
            SpringPanel.Begin(_selectorIcon, _icons[_currentIdx].localPosition, 8); 
        }
    }

    private GameObject InstantiateListItem(ref float pos, GameObject item, Transform parent)
    {
        GameObject instance = Instantiate(item);

        instance.SetActive(true);

        // Setting parent keeps the world position, so the local position is reset afterwards and
        // then offset by pos.
        instance.transform.parent = parent;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localScale = Vector3.one;

        float colliderWidth = instance.GetComponent<BoxCollider2D>().size.x;
        Vector3 scale = instance.transform.localScale;

        float itemWidth = colliderWidth*scale.x;

        instance.transform.localPosition += new Vector3(pos, 0, 0) ; 

        // Advancing pos by the scaled width places the next item right after this one.
        pos += itemWidth;        

        return instance; 
    }
}
