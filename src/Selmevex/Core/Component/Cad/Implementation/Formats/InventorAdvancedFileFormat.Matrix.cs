using Inventor;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public partial class InventorAdvancedFileFormat
  {
    /// <summary>
    /// The occurrence's transformation in its top assembly as a Matrix4x4: Inventor's matrix
    /// (applied to column vectors, translation in the fourth column) transposed, its translation
    /// scaled by ScaleFactor.
    /// </summary>
    private Matrix4x4 GetMatrix4x4(ComponentOccurrence occurrence)
    {
      Matrix transformation = occurrence.Transformation;
      var values = new double[16];
      for (int row = 0; row < 4; row++)
      {
        for (int column = 0; column < 4; column++)
        {
          values[column * 4 + row] = transformation[row + 1, column + 1];
        }
      }
      for (int i = 12; i < 15; i++)
      {
        values[i] *= ScaleFactor;
      }
      ReleaseComObject(transformation);
      return Matrix4x4.FromArray(values);
    }
  }
}
