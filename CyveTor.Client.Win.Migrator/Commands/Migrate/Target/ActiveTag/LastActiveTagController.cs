/*
 * Wraps one name string, given at construction and replaceable later through its setter.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagController
    {
        public LastActiveTagController(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
