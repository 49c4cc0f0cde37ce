/*
 * Animates Body by stepping through the first four WalkSprites, one every 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hero : MonoBehaviour
{
    public Image Body;
    public Sprite[] WalkSprites;

    private float _walkSpriteTimeBuffer;
    private int _walkSpriteIndex;

    void Update()
    {
        Body.sprite = WalkSprites[_walkSpriteIndex];

        _walkSpriteTimeBuffer += Time.deltaTime;
        // The loop catches up after long frames: 0.25 seconds advances two sprites and carries
        // 0.05 over.
        while (_walkSpriteTimeBuffer > 0.1f)
        {
            _walkSpriteTimeBuffer -= 0.1f;
            _walkSpriteIndex = (_walkSpriteIndex + 1) % 4;
        }
    }
}
