/*
 * Editor tools; the crop-rotate view uses Crop and Rotate for its two tool buttons.
 */
namespace SolbeRia.Annotations.Tools
{
    public enum AnnotationToolType
    {
        Hand,
        Pencil,
        Eraser,
        Arrow,
        Oval,
        Line,
        Rectangle,
        Triangle,
        Text,
        Horodatage,
        CropRotate,
        Crop,
        Rotate
    };
}
