/*
 * Exception type for export configuration errors, built from a message only.
 */
using System;

namespace Welteria.LandaTor.Export
{
  public class ExportConfigurationException : Exception
  {
    public ExportConfigurationException(string message) : base(message)
    {
    }
  }
}
