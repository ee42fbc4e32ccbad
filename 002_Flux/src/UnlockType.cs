// The console's unlock commands name UnlockManager's unlock kinds without the class name.
global using UnlockType = UnlockManager.UnlockType;
