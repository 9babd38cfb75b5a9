// Stands in for the Prirarel cloud: starts the stand-in on 127.0.0.1 at the port given (default 5080).
using System;
using Prirarel.Cloud.StandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : CloudStandIn.DefaultPort;
CloudStandIn.Create(port).Run();
