/// <summary>
/// A container the water filler pours into (waterFiller).
/// </summary>
public interface IWaterFillable
{
    // How full the container is, from 0 (empty) to 1 (full).
    float waterLevel { get; set; }

    // Pours in the amount; false once the container takes no more water.
    bool FillWater(float amount);
}
