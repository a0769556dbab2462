/*
 * Four fixed timeline schemas, each keeping its name in a ChangeLogSchemaType inside a
 * ChangeLogSchema, so a timeline's SchemaName is read as Schema.Type.Name.
 */
using System;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    /// <summary>
    /// The timeline schemas; a timeline's SchemaName is its schema's Type.Name.
    /// </summary>
    public static class ChangeLogSchemas
    {
        /// <summary>
        /// These strings are what lands in Timeline.SchemaName; the migrator test expects
        /// "CyveTor/Applications" and "CyveTor/Tags" there.
        /// </summary>
        public static readonly ChangeLogSchema Tag = new ChangeLogSchema("CyveTor/Tags");
        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema("CyveTor/ComputerUsage");
        public static readonly ChangeLogSchema Application = new ChangeLogSchema("CyveTor/Applications");
        public static readonly ChangeLogSchema Document = new ChangeLogSchema("CyveTor/Documents");
    }

    public class ChangeLogSchema
    {
        /// <summary>
        /// The name is kept as given, with no check for null or empty.
        /// </summary>
        public ChangeLogSchema(string typeName)
        {
            Type = new ChangeLogSchemaType(typeName);
        }

        public ChangeLogSchemaType Type { get; private set; }
    }

    public class ChangeLogSchemaType
    {
        public ChangeLogSchemaType(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
