/*
 * Empty EnemyPattern subclass used as the base for patrol patterns.
 */
using UnityEngine;
using UnityEngine.Events;

public class PatrolPattern : EnemyPattern
{

}
