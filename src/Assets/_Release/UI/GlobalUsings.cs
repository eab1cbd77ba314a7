// CharacterCustomizationUI.cs is in the global namespace without `using QuavoTo;` and derives from QuavoTo.GNUIModal.
// Files in namespace QuavoTo find QuavoTo.GNUIModal first, so this alias changes nothing for them.
global using GNUIModal = QuavoTo.GNUIModal;
