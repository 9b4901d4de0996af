// The module's own namespaces that the files name only in a using directive.
namespace jp.co.belnoria.impl.app { }
namespace jp.co.belnoria.impl.app.@base { }
namespace jp.co.belnoria.impl.ios.app { }
namespace jp.co.belnoria.impl.ios.check { }
namespace jp.co.belnoria.impl.ios.device { }
namespace jp.co.belnoria.impl.ios.device.policy { }
namespace jp.co.belnoria.impl.ios.license { }
namespace jp.co.belnoria.impl.ios.policy { }
namespace jp.co.belnoria.impl.ios.profile { }
namespace jp.co.belnoria.impl.ios.provisioning { }
