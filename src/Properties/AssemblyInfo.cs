using System.Runtime.CompilerServices;

// The tests reach the internal drivers (cAlicatFlowControler, cSensirion, cFlowControl, ...).
[assembly: InternalsVisibleTo("DorsaTra.Tests")]
