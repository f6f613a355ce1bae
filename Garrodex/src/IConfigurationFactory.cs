/*
 * Public contract that builds an IConfiguration from a reload flag and an optional ConfigSet.
 */
using Garrodex.MaxDb.Vss;
using Microsoft.Extensions.Configuration;

public interface IConfigurationFactory
{
    IConfiguration CreateConfiguration(bool reload, ConfigSet? configSet);
}
