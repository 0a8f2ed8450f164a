// Stand-in for the delivery platform's backend process: serves its HTTP API (see CourierBackend).
using Server;

CourierBackend.Build(args).Run();
