// Part of the VSS stand-in: the requestor (the backup application's side of VSS). It drives a
// subscribed writer through a backup or a restore and prints what the writer reported.
//   VssRequestor backup <writer name> full|copy|incremental [--components] [--component <name>]... [--save <file>]
// --components selects the writer's components; --component adds one that the backup application
// itself selects.
//   VssRequestor restore <writer name> <file saved by a backup>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Xml.Linq;
using LORSAVIA.Vss;

internal static class Program
{
    private static StreamReader _reader;
    private static StreamWriter _writer;

    private static int Main(string[] args)
    {
        if (args.Length < 3 || (args[0] != "backup" && args[0] != "restore"))
        {
            Console.Error.WriteLine("usage: VssRequestor backup <writer> full|copy|incremental [--components] [--component <name>]... [--save <file>] | restore <writer> <file>");
            return 2;
        }
        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        socket.Connect(new UnixDomainSocketEndPoint(VssWriter.SocketPath(args[1])));
        using var stream = new NetworkStream(socket);
        _reader = new StreamReader(stream);
        _writer = new StreamWriter(stream) { AutoFlush = true };
        var session = new VssEvent { SessionId = Guid.NewGuid() };
        string[] steps;
        if (args[0] == "backup")
        {
            session.BackupType = args[2] == "copy" ? VssBackupType.Copy : args[2] == "incremental" ? VssBackupType.IncrementalDatabase : VssBackupType.FullBackup;
            var identify = Send("Identify", session);
            if (identify == null) return 1;
            Console.WriteLine(identify.Metadata);
            session.ComponentsSelected = args.Contains("--components") || args.Contains("--component");
            if (session.ComponentsSelected)
                session.Components = XElement.Parse(identify.Metadata).Elements("Component")
                    .Select(c => new VssComponent { LogicalPath = (string)c.Attribute("logicalPath"), ComponentName = (string)c.Attribute("name"), BackupOptions = new List<string>() }).ToList();
            for (var i = 3; i < args.Length - 1; i++)
                if (args[i] == "--component") session.Components.Add(new VssComponent { ComponentName = args[i + 1], BackupOptions = new List<string>() });
            steps = new[] { "PrepareBackup", "PrepareSnapshot", "Freeze", "Thaw", "PostSnapshot", "BackupComplete", "BackupShutdown" };
        }
        else
        {
            session = JsonSerializer.Deserialize<VssEvent>(File.ReadAllText(args[2]));
            steps = new[] { "PreRestore", "PostRestore" };
        }
        foreach (var step in steps)
        {
            if (step == "BackupComplete") session.Components.ForEach(c => c.BackupSucceeded = true);
            var result = Send(step, session);
            if (result == null)
            {
                Send("Abort", session);
                return 1;
            }
            session.Components = result.Components;
        }
        var save = Array.IndexOf(args, "--save");
        if (save > 0) File.WriteAllText(args[save + 1], JsonSerializer.Serialize(session));
        return 0;
    }

    /// <summary>Sends one event and prints the writer's result; null when the writer failed.</summary>
    private static VssEventResult Send(string name, VssEvent session)
    {
        session.Name = name;
        _writer.WriteLine(JsonSerializer.Serialize(session));
        var result = JsonSerializer.Deserialize<VssEventResult>(_reader.ReadLine());
        Console.WriteLine($"{name}: {(result.Succeeded ? "succeeded" : "failed")}{(result.Error == null ? "" : " " + result.Error)}");
        foreach (var component in result.Components)
            Console.WriteLine($"  component {component.LogicalPath}\\{component.ComponentName} succeeded={component.BackupSucceeded} metadata={component.BackupMetadata}");
        return result.Succeeded ? result : null;
    }
}
