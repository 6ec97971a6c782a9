/*
 * Drops a paratrooper from transport height and moves it down along z each physics step until it
 * reaches the ground plane at z equal to zero. DeployFromTransport sets the starting height and
 * the distance left to fall. FixedUpdate then advances the fall through Fall and, once that
 * distance is used up, clears the falling flag.
 */
using UnityEngine;

public class ParatrooperTroopUnitHelper
{
    private EntityController ec;

    // Falling logic
    private bool m_isFalling;
    private float m_distanceToFall;
    private float m_distanceFallen;
    private Vector3 m_fallDirection;

    public ParatrooperTroopUnitHelper(EntityController ec)
    {
        this.ec = ec;
    }

    public bool IsFalling()
    {
        return m_isFalling;
    }

    /// <summary>
    /// Only the first transport level config's minHeight is read. With no configs the unit starts
    /// at height zero and lands on the next check. For minHeight 10 the unit is placed at z -10,
    /// falls toward +z and has 10 units to cover.
    /// </summary>
    public void DeployFromTransport()
    {
        m_isFalling = true;

        float maxHeight = 0;
        foreach (TroopLevelConfig levelConfig in TroopConfig.Get(TagEnum.transport).troopLevelConfigs)
        {
            maxHeight = levelConfig.minHeight;
            break;
        }

        Vector3 position = ec.isobody.position;
        position.z = -maxHeight;
        ec.isobody.ForcePosition2( position );

        m_fallDirection = Vector3.forward;
        m_distanceToFall = Mathf.Abs(ec.isobody.position.z);

        ec.ChangeDisplayState(TagEnum.jump, TagEnum.NULL);

        Main.GetInstance().battleMgr.DeployParatrooper();
    }

    private void Fall()
    {
        float deltaTime = Time.fixedDeltaTime;

        Vector3 currentPosition = ec.isobody.position;

        Vector3 newPosition = currentPosition + m_fallDirection * deltaTime * GetFallSpeed();

        // Runs only while distance remains, so calls after landing leave the position untouched.
        if (m_distanceToFall > 0)
        {
            float movePerSecond = m_fallDirection.magnitude;
            float distanceMoved = movePerSecond * deltaTime * GetFallSpeed() + 1e-05f;

            if (m_distanceToFall < distanceMoved)
            {
                float percentMoved = m_distanceFallen / distanceMoved;
                newPosition = currentPosition + m_fallDirection * deltaTime * GetFallSpeed() * percentMoved;
            }

            m_distanceFallen += distanceMoved;
            m_distanceToFall -= distanceMoved;

            // When a step carries the unit past the ground, z is pinned to 0 so it ends on the
            // ground plane.
            if (m_distanceToFall < 0)
            {
                newPosition.z = 0;
            }

            ec.UpdatePositionAndWorldGrid(newPosition);
        }
    }

    public void FixedUpdate()
    {
        Fall();

        // Landing is detected here after Fall has moved the unit, so the flag clears on the same
        // tick the distance reaches zero or below.
        if (m_isFalling && m_distanceToFall <= 0)
        {
            m_isFalling = false;
            if (ec.GetTroopHelper().isOnDefense)
            {
                // Only play idle animation if we're going to stay in this position.
                StartIdleAnimation();
            }
        }
    }

    private float GetFallSpeed()
    {
        return ec.isobody.fallSpeed;
    }

    private void StartIdleAnimation()
    {
        if (ec.InSimulation)
        {
            ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
        }
    }
}
