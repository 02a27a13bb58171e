/*
 * Keeps one visible page made from a list of prefabs matched by name, and slides a new page in
 * from one side while the current one leaves on the other. LoadFirstPage clears all children and
 * places a page at the origin with no animation. It must run first, since LoadNewPage returns null
 * without a current page. LoadNewPage starts an UpdateScrolling timer about 60 times a second, and
 * when the slide ends the old page is destroyed and the new one becomes current.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIItemPageManager : MonoBehaviour
{
    public GameObject[] availablePages;
    [HideInInspector]
    public GameObject currentPage;
    [HideInInspector]
    public GameObject nextPage;

    public enum TransitionDirection { Up, Down, Left, Right };
    public TransitionDirection transitionDirection = TransitionDirection.Down;

    public float pageGapX = 850f;
    public float pageGapY = 850f;

    Vector2 finalPosition;
    float transitionTime;

    public GameObject LoadFirstPage( string pageName )
    {
        // Destroy is deferred to the end of the frame, so old children still exist while the new
        // page is added.
        if( transform.childCount > 0 )
            foreach( Transform child in transform )
                Destroy( child.gameObject );

        foreach( GameObject page in availablePages )
        {
            if( pageName == page.name )
            {
                GameObject instance = Instantiate( page ) as GameObject;
                instance.transform.SetParent( transform );
                instance.transform.localScale = Vector3.one;
                instance.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                currentPage = instance;

                return instance;
            }
        }

        // Returns null when no prefab has the given name; the old children are destroyed anyway.
        return null;
    }

    public GameObject LoadNewPage( string pageName, TransitionDirection direction )
    {
        if( !currentPage )
            return null;

        // A running slide is finished at once: forcing the time to 1 snaps both pages and promotes
        // the next page, which the new page then replaces.
        if( IsInvoking( "UpdateScrolling" ) )
        {
            CancelInvoke( "UpdateScrolling" );
            transitionTime = 1;
            UpdateScrolling();
        }

        foreach( GameObject page in availablePages )
        {
            if( pageName == page.name )
            {
                // finalPosition is where the current page goes and the new page starts at its
                // negative, so Down with an 850 gap brings the new page in from y = 850 while the
                // old one leaves toward y = −850.
                switch( direction )
                {
                    case TransitionDirection.Up: finalPosition = new Vector2( 0, pageGapY ); break;
                    case TransitionDirection.Down: finalPosition = new Vector2( 0, -pageGapY ); break;
                    case TransitionDirection.Left: finalPosition = new Vector2( -pageGapX, 0 ); break;
                    case TransitionDirection.Right: finalPosition = new Vector2( pageGapX, 0 ); break;
                }

                GameObject instance = Instantiate( page ) as GameObject;
                instance.transform.SetParent( transform );
                instance.transform.localScale = Vector3.one;
                instance.GetComponent<RectTransform>().anchoredPosition = -finalPosition;

                nextPage = instance;

                transitionTime = 0;

                InvokeRepeating( "UpdateScrolling", 0, 0.0166667f );

                AkSoundEngine.PostEvent( "bubble_gui_play", GameManager.Instance.gameObject );

                return instance;
            }
        }

        return null;
    }

    void UpdateScrolling()
    {
        // Nothing moves while either page is missing.
        if( nextPage == null || currentPage == null )
            return;
        
        // Progress uses Time.fixedDeltaTime per call; with a 0.02 step the slide takes 50 calls,
        // about 0.83 seconds at this timer rate.
        transitionTime += Time.fixedDeltaTime;
        transitionTime = Mathf.Clamp01( transitionTime );

        float x1 = currentPage.GetComponent<RectTransform>().anchoredPosition.x;
        float y1 = currentPage.GetComponent<RectTransform>().anchoredPosition.y;

        float x2 = nextPage.GetComponent<RectTransform>().anchoredPosition.x;
        float y2 = nextPage.GetComponent<RectTransform>().anchoredPosition.y;

        // Each call eases from the page's current position rather than its start, so the motion
        // compounds; at time 1 SmoothStep returns the target exactly, landing both pages.
        x1 = Mathf.SmoothStep( x1, finalPosition.x, transitionTime );
        y1 = Mathf.SmoothStep( y1, finalPosition.y, transitionTime );

        x2 = Mathf.SmoothStep( x2, 0, transitionTime );
        y2 = Mathf.SmoothStep( y2, 0, transitionTime );

        currentPage.GetComponent<RectTransform>().anchoredPosition = new Vector2( x1, y1 );
        nextPage.GetComponent<RectTransform>().anchoredPosition = new Vector2( x2, y2 );

        if( transitionTime >= 1 )
        {
            CancelInvoke( "UpdateScrolling" );

            Destroy( currentPage );
            currentPage = nextPage;
            nextPage = null;
        }
    }
}
