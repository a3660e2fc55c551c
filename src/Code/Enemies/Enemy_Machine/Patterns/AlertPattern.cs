/*
 * Adds no behaviour; every EnemyPattern hook stays an empty no-op.
 */
using UnityEngine;

public class AlertPattern : EnemyPattern
{

}
