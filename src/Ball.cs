/*
 * Turns the ball's collisions into scoring and game over. Awake publishes the instance as Ball.b
 * and caches the transform, Physics2 and renderer that other code reads. Each landing on a Block
 * that Physics2.Jump accepts adds a point. A perfect landing can grow the block and an imperfect
 * one shrinks it, and then Spawner moves the block. Falling below y -1 or touching a BlockClone
 * ends the game, and touching the spawner's diamond collects it. perfectCount carries the current
 * perfect streak across landings, and Reset clears it.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    // A landing counts as perfect when the ball's x is this close to the block's centre.
    public const float PERFECT_DISTANCE = 0.3f;

    public static Ball b;
    [HideInInspector]
    public Transform cTransform;
    [HideInInspector]
    public Physics2 ph;
    [HideInInspector]
    public MeshRenderer mr;

    int perfectCount;

    void Awake()
    {
        b = this;
        cTransform = transform;
        ph = GetComponent<Physics2>();
        mr = GetComponent<MeshRenderer>();

        // Keeps the renderer's existing material when no ball material is returned.
        Material material = Util.GetBallMaterial();
        if (material != null)
        {
            mr.material = material;
        }
    }

    public void Reset()
    {
        perfectCount = 0;
    }

    void Update()
    {
        // Checked every frame while a run is active, so dropping below y -1 counts as a fall even
        // without any collision.
        if (GameController.controller.game && cTransform.position.y < -1)
        {
            Die();
        }
    }

    void Die()
    {
        SoundManager.instance.PlayDie();
        GameController.controller.GameStop();
    }

    void OnCollisionEnter(Collision c)
    {
        GameController controller = GameController.controller;
        if (!controller.game)
        {
            return;
        }

        // Checked before the Block tag, so touching a BlockClone ends the run even in the middle
        // of a streak.
        if (c.gameObject.tag == "BlockClone")
        {
            Die();
            return;
        }

        // When Jump returns false the contact does not count: no score and no change to the
        // streak.
        if (c.gameObject.tag != "Block" || !ph.Jump())
        {
            return;
        }

        controller.score++;
        TopBar.instance.UpdateScore(controller.score);

        // Compares world x only. A ball at 0.2 over a block at 0 is perfect; at 0.35 it is not.
        if (Mathf.Abs(cTransform.position.x - c.transform.position.x) < PERFECT_DISTANCE)
        {
            perfectCount++;
            if (perfectCount > controller.perfectCountMax)
            {
                controller.perfectCountMax = perfectCount;
            }
            // Once the streak reaches the remote trigger, each further perfect landing grows the
            // block again.
            if (perfectCount >= RemoteVariables.Block_PerfectTrigger)
            {
                Spawner.s.ChangeBlockSize(1);
            }
        }
        else
        {
            perfectCount = 0;
            Spawner.s.ChangeBlockSize(-1);
        }

        // Runs after every counted landing, perfect or not, with the current streak, which is 0
        // after a miss.
        Spawner.s.MoveBlock(perfectCount);

        // Uses equality, so the speed-up fires only on the landing that reaches exactly that
        // score.
        if (controller.score == RemoteVariables.UpSpeedScore)
        {
            ph.UpSpeed();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Works only during play. The diamond is hidden on pickup, so it cannot be counted again
        // until it is shown again.
        if (GameController.controller.game && other.gameObject == Spawner.s.diamond)
        {
            GameController.controller.diamond++;
            Spawner.s.diamond.SetActive(false);
            SoundManager.instance.PlayDiamond();
        }
    }
}
