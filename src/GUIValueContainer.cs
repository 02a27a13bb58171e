/*
 * Shows an integer read from obscured prefs under the key dataToRead. When the value changes, it
 * counts the label from the old value to the new one over about a second and emits flying items
 * for the difference. Forced text or an inactive object skips the animation and sets the value
 * directly. Refresh starts a count and FixedUpdate drives it.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIValueContainer : MonoBehaviour {

    [Header("Setup")]
    public string dataToRead;
    public GUIFlow.Item item;

    [Header("Interface elements")]
    public Text valueText;
    public GameObject valueObject;
    public GUIAnimator animator;

    int value;
    int beginValue;
    int targetValue;
    bool forceText;

    float animValue = 1;

    public void DirectSet()
    {
        value = ObscuredPrefs.GetInt( dataToRead );
        beginValue = value;
        targetValue = value;
        valueText.text = value.ToString( "N0" );
    }

    public void Refresh()
    {
        if( forceText || !gameObject.activeInHierarchy )
        {
            DirectSet();
            return;
        }

        beginValue = value;
        targetValue = ObscuredPrefs.GetInt( dataToRead );
        animValue = 0;

        if( targetValue != value )
        {
            // The amount passed is the signed difference, so a decrease sends a negative count
            // with a DownOut emit.
            if( targetValue > beginValue )
                GameManager.Instance.guiElements.flow.Emit( item, valueObject.GetComponent<RectTransform>(), 1, targetValue - beginValue, GUIFlow.EmitType.UpIn, 1, animator );

            else if( targetValue < beginValue )
                GameManager.Instance.guiElements.flow.Emit( item, valueObject.GetComponent<RectTransform>(), 1, targetValue - beginValue, GUIFlow.EmitType.DownOut, 1, animator );
        }
    }

    public void ForceText( string text )
    {
        forceText = true;
        valueText.text = text;
    }

    public void DisableForcedText()
    {
        forceText = false;
    }

    void FixedUpdate()
    {
        if( forceText || !gameObject.activeInHierarchy || targetValue == value )
            return;

        animValue += Time.fixedDeltaTime;
        animValue = Mathf.Clamp01( animValue );

        // Values round toward the target: counting 100 to 200 at animValue 0.1 gives SmoothStep
        // 102.8, shown as 103.
        if( targetValue < value )
                value = Mathf.FloorToInt( Mathf.SmoothStep( beginValue, targetValue, animValue ) );
        else
                value = Mathf.CeilToInt( Mathf.SmoothStep( beginValue, targetValue, animValue ) );

        if( animValue >= 1 )
            value = targetValue;

        valueText.text = value.ToString( "N0" );
    }
}
