/*
 * Moves one flying icon from a start point to an end point with smoothstep easing, fades it in and
 * out, and destroys it on arrival. Flow items travel between the fromPos and toPos set by the
 * spawner with a random tilt, and Curve flows add a sideways arc and a size pulse. Emitted items
 * instead build a path 200 units above or below pointPos with random jitter. The public fields
 * must be set before Start, which turns time into a per-step increment, and the item is also
 * destroyed as soon as its GUIAnimator leaves IdleTarget.
 */
using UnityEngine;
using System.Collections;

public class GUIFlowItem : MonoBehaviour
{
    [HideInInspector]
    public float time;
    float t;
    [HideInInspector]
    public float speed;
    [HideInInspector]
    public Vector2 fromPos;
    [HideInInspector]
    public Vector2 toPos;
    [HideInInspector]
    public Vector2 pointPos;
    [HideInInspector]
    public float itemScale;
    [HideInInspector]
    public GUIFlow.FlowType flowType;
    [HideInInspector]
    public GUIFlow.EmitType emitType;
    [HideInInspector]
    public bool isFlow;
    [HideInInspector]
    public GUIAnimator animator;

    float posX;
    float posY;

    Transform myTransform;
    SpriteRenderer image;

    Vector2 direction = Vector2.zero;
    float randomScale;
    float randomShift;
    float startScale;

    Animator anim;

    void Start()
    {
        image = transform.FindChild( "Icon" ).GetComponent<SpriteRenderer>();
        myTransform = GetComponent<Transform>();
        myTransform.localScale *= itemScale;
        startScale = myTransform.localScale.x;

        // FixedUpdate adds speed to t once per call, so time = 0.5 gives speed 0.0333 and 30 calls
        // to reach t = 1; a time of zero makes speed infinite and ends the trip on the first call.
        speed = 0.0166667f / time;

        if( isFlow == true )
        {
            myTransform.localEulerAngles = new Vector3( 0, 0, Random.Range( -20f, 20f ) );
            randomScale = Random.Range( -0.05f, 0.05f );
            randomShift = Random.Range( -1f, 1f );
            // The arc offset is one fifteenth of the travel vector turned 90 degrees, so a
            // 300-unit trip bows sideways by up to 20 units times randomShift.
            direction = ( toPos - fromPos ).normalized * Vector2.Distance( fromPos, toPos ) / 15;
            direction = RotateVector( direction, 90f );
        }

        else
        {
            // The integer overload gives whole offsets from −20 to 19.
            float randomPosX = Random.Range( -20, 20 );
            float randomPosY = Random.Range( -20, 20 );

            // DownIn falls from 200 units above onto the point and DownOut drops from the point to
            // 200 below; the Up variants mirror this.
            switch( emitType )
            {
                case GUIFlow.EmitType.DownIn:
                    fromPos = new Vector2( pointPos.x + randomPosX, pointPos.y + randomPosY + 200 );
                    toPos = pointPos;
                    break;

                case GUIFlow.EmitType.DownOut:
                    fromPos = pointPos;
                    toPos = new Vector2( pointPos.x + randomPosX, pointPos.y + randomPosY - 200 );
                    break;

                case GUIFlow.EmitType.UpIn:
                    fromPos = new Vector2( pointPos.x + randomPosX, pointPos.y + randomPosY - 200 );
                    toPos = pointPos;
                    break;

                case GUIFlow.EmitType.UpOut:
                    fromPos = pointPos;
                    toPos = new Vector2( pointPos.x + randomPosX, pointPos.y + randomPosY + 200 );
                    break;
            }
        }

        myTransform.position = new Vector3( fromPos.x, fromPos.y, 0 );

        // With an Animator, the coroutine plays it at a random high speed for two frames so icons
        // start on different frames, then sets speed 2.
        if( transform.FindChild( "Icon" ).GetComponent<Animator>() )
        {
            anim = transform.FindChild( "Icon" ).GetComponent<Animator>();

            StartCoroutine( "AnimatorRandomFrame" );
        }
    }

    IEnumerator AnimatorRandomFrame()
    {
        anim.speed = Random.Range( 0f, 1000f );
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        anim.speed = 2;
    }

    void FixedUpdate()
    {
        // Destroy takes effect after this frame, so the rest of this step still runs.
        if( animator.animStatus != GUIAnimator.AnimStatus.IdleTarget )
            Destroy( gameObject );

        t += speed;
        t = Mathf.Clamp01( t );

        posX = Mathf.SmoothStep( fromPos.x, toPos.x, t );
        posY = Mathf.SmoothStep( fromPos.y, toPos.y, t );
        myTransform.position = new Vector3( posX, posY, 0 );
        // Setting the world position resets z to 0 first, so the −100 local z is reapplied each
        // call rather than accumulating.
        myTransform.localPosition += new Vector3( 0, 0, -100 );

        if( isFlow )
        {
            if( flowType == GUIFlow.FlowType.Curve )
            {
                // sin(t·180°) is 0 at both ends and 1 at t = 0.5, so the arc and the size peak
                // mid-flight, with scale going from 0.5 to 1.0 times startScale plus the random
                // ±0.05.
                myTransform.position += new Vector3( direction.x, direction.y, 0 ) * Mathf.Sin( t * 180 * Mathf.Deg2Rad ) * randomShift;
                myTransform.localScale = Vector3.one * startScale * ( 0.5f + ( Mathf.Sin( t * 180 * Mathf.Deg2Rad ) / 2 ) + randomScale );
            }
        }

        if( image != null )
        {
            if( isFlow )
            {
                // Flow items fade over the first and last fifteenth of the trip: t = 0.03 gives
                // alpha 0.45, and the icon is opaque from about t = 0.067 to 0.933.
                if( t < 0.5f )
                    image.color = new Color( 1, 1, 1, Mathf.Clamp01( t * 15 ) );

                else
                    image.color = new Color( 1, 1, 1, Mathf.Clamp01( ( 1 - t ) * 15 ) );
            }

            else
            {
                // Outgoing emits stay opaque until t ≈ 0.09, because 1.1 − 1.1t only drops below 1
                // there, then fade to 0 at the end; incoming emits reach full opacity at t ≈ 0.91.
                if( emitType == GUIFlow.EmitType.DownOut || emitType == GUIFlow.EmitType.UpOut )
                    image.color = new Color( 1, 1, 1, Mathf.Clamp01( 1.1f - t * 1.1f ) );

                else if( emitType == GUIFlow.EmitType.DownIn || emitType == GUIFlow.EmitType.UpIn )
                    image.color = new Color( 1, 1, 1, Mathf.Clamp01( t * 1.1f ) );
            }
        }

        else
        {
            // With no cached renderer, the first child's SpriteRenderer is tried; the empty catch
            // covers a transform with no children.
            try
            {
                image = transform.GetChild( 0 ).GetComponent<SpriteRenderer>();
            }
            catch { }
        }

        if( t >= 1.0f )
            Destroy( gameObject );
    }

    /// <summary>
    /// Rotates counter-clockwise by the given degrees; at 90 degrees (x, y) becomes (−y, x).
    /// </summary>
    Vector2 RotateVector( Vector2 v, float degrees )
    {
        float angle = degrees * Mathf.Deg2Rad;
        float sa = Mathf.Sin( angle );
        float ca = Mathf.Cos( angle );

        float tx = v.x;
        float ty = v.y;
        v.x = ( ca * tx ) - ( sa * ty );
        v.y = ( sa * tx ) + ( ca * ty );

        return v;
    }
}
