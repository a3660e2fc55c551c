/// <summary>
/// Names the three coordinate axes, x, y and z, one value each.
/// </summary>
public enum Axis { x, y, z }
