/// <summary>
/// Kind of weapon a hit came from; LastWeaponType marks "unset".
/// </summary>
public enum WeaponType
{
	Default,
	Lunge,
	Heavy,
	Projectile,
	LastWeaponType,
}
