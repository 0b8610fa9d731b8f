/*
 * Adds two things to the serialization options: a data schema and a predicate over path strings.
 * Both are stored as given and exposed read-only. Indentation, casing and string formats go to the
 * base class.
 */
using System;
using Lordatec.Framework.DataSchema;

namespace Lordatec.Framework.Common.Serialization;

public sealed class DataSerializationOptions : SerializationOptions
{
  public DataSerializationOptions(IDataSchema dataSchema,
                                  Func<string, bool> ignoreDataAtPath,
                                  bool indented = false,
                                  Case @case = Case.Unchanged,
                                  IProvideStringFormat? stringFormats = null) : base(indented, @case, stringFormats)
  {
    DataSchema = dataSchema;
    IgnoreDataAtPath = ignoreDataAtPath;
  }

  public IDataSchema DataSchema { get; }

  public Func<string, bool> IgnoreDataAtPath { get; }
}
