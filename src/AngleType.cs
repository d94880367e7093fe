/// <summary>
/// How an angle is measured (angle_configuration.angle_type_id). Global, because its caller
/// AngleConfigurationUtil does not import MoxiEnum.
/// </summary>
public enum AngleType {
    Vector2Vector = 1,
    PlaneFirstStage = 2,
    PlaneSecondStage = 3
}
