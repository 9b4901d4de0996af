// Stand-in for the server framework's namespaces that src/ names only in a using directive.
// Compiled into the module assembly too, since a namespace without types leaves no trace in a referenced assembly.
namespace jp.co.belnoria.appserver.resource.jxa { }
namespace jp.co.belnoria.exception { }
namespace jp.co.belnoria.http.session { }
namespace jp.co.belnoria.so.access { }
namespace jp.co.belnoria.util { }
namespace jp.co.belnoria.ios.app { }
namespace jp.co.belnoria.ios.app.distribute { }
namespace jp.co.belnoria.ios.app.policy { }
namespace jp.co.belnoria.ios.check { }
namespace jp.co.belnoria.ios.device.authority { }
namespace jp.co.belnoria.ios.device.@event { }
namespace jp.co.belnoria.ios.device.information { }
namespace jp.co.belnoria.ios.device.policy { }
namespace jp.co.belnoria.ios.device.profile { }
namespace jp.co.belnoria.ios.diagnostic { }
namespace jp.co.belnoria.ios.profile { }
namespace jp.co.belnoria.ios.provisioning { }
