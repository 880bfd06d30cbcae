/*
 * Swaps the label's sprite between sprites[0] for move-limited levels and sprites[1] for any other
 * limit. It follows LevelManager.THIS.OnLimitTypeChange while enabled and unsubscribes on disable.
 */
using HackAttackOffice;
using UnityEngine;
using UnityEngine.UI;

public class MovesLabel : MonoBehaviour
{
    public Sprite[] sprites;

    void OnEnable()
    {
        // If no LevelManager exists yet, the sprite is left unchanged and no later change is
        // followed.
        if (LevelManager.THIS != null)
        {
            LevelManager.THIS.OnLimitTypeChange += ChangeSprite;
            ChangeSprite();
        }
    }

    void ChangeSprite()
    {
        if (LevelManager.THIS.limitType == LimitType.moves)
        {
            GetComponent<Image>().sprite = sprites[0];
        }
        else
        {
            GetComponent<Image>().sprite = sprites[1];
        }
    }

    void OnDisable()
    {
        if (LevelManager.THIS != null)
        {
            LevelManager.THIS.OnLimitTypeChange -= ChangeSprite;
        }
    }
}
