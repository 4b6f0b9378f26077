namespace Welteria.Export.Rendering
{
    /// <summary>
    /// A caption and its value, drawn as "Name: Value" under an exported picture.
    /// </summary>
    public class NamedField
    {
        public NamedField(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
