namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Interaktionslogik für MyResource.xaml
    /// </summary>
    public partial class MyResource
    {
        /// <summary>
        /// The dictionary declares no entries, so nothing is initialised here.
        /// </summary>
        public MyResource()
        {
        }
    }

}
