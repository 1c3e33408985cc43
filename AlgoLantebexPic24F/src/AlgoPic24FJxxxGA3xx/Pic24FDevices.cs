/*
 * Enumerates two PIC24FJ device families, separate from the GA1xx Pic24FDevices enum.
 */
namespace AlgoLantebexPic24F.AlgoPic24FJxxxGA3xx
{
  public enum Pic24FDevices
  {
    PIC24FJxxxGA306,
    PIC24FJxxxGC006,
  }
} // namespace
