/*
 * Runs a timed sequence of "look", "move" and "jump" HUD prompts, advancing each step when input
 * totals gathered in Update pass thresholds or the player stands on a tile above the spawn point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialInstructions : MonoBehaviour
{
    /// <summary>
    /// Running sums of absolute input, added each frame without time scaling, compared against
    /// fixed thresholds in the coroutine.
    /// </summary>
    private float _totalLookX = 0;
    private float _totalLookY = 0;
    private float _totalMoveX = 0;
    private float _totalMoveZ = 0;

    private bool _reachedHigherPlatform = false;

    private void Start()
    {
        StartCoroutine("ShowInstructionsAsync");
    }

    private void Update()
    {
        // Stops the prompt sequence once the level ends, while the totals keep accumulating.
        if (Level.Instance.State == LevelState.Stopping || Level.Instance.State == LevelState.Stopped)
            StopAllCoroutines();

        if (Player.Instance != null)
        {
            _totalLookX += Mathf.Abs(Controls.Look.x);
            _totalLookY += Mathf.Abs(Controls.Look.y);
            _totalMoveX += Mathf.Abs(Controls.Movement.x);
            _totalMoveZ += Mathf.Abs(Controls.Movement.z);

            var tile = Player.Instance.CurrentTile;
            if (tile != null)
            {
                if (tile.transform.position.y > LevelSpawn.Instance.transform.position.y)
                    _reachedHigherPlatform = true;
            }
        }
    }

    private IEnumerator ShowInstructionsAsync()
    {
        yield return new WaitForSeconds(4.5f);

        HUD.Instance.ShowInstructions("look");
        yield return new WaitForSeconds(2.5f);

        // Leaves the look step when both look totals pass their limits, or when the move step's
        // own exit condition already holds, so an early mover skips ahead.
        while ((_totalLookX <= 75 || _totalLookY <= 25) && ((_totalMoveX <= 3 || _totalMoveZ <= 3) && !_reachedHigherPlatform))
            yield return null;

        HUD.Instance.HideInstructions();
        yield return new WaitForSeconds(.15f);
        HUD.Instance.ShowInstructions("move");
        yield return new WaitForSeconds(2.5f);

        while ((_totalMoveX <= 3 || _totalMoveZ <= 3) && !_reachedHigherPlatform)
            yield return null;

        HUD.Instance.HideInstructions();
        yield return new WaitForSeconds(.15f);
        HUD.Instance.ShowInstructions("jump");
        yield return new WaitForSeconds(2.5f);

        // Only standing on a tile above the spawn height ends the jump step.
        while (!_reachedHigherPlatform)
            yield return null;

        HUD.Instance.HideInstructions();
    }
}
