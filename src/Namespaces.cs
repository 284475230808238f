/*
 * Namespaces that files import but whose members this part of the game does not hold.
 */
namespace Settings { }
namespace TableData { }
namespace Core.Components { }
