// Boss_03's arms, as StraightArms.SetTarget/RemoveTarget return them
public enum Hand { Left, Right }
