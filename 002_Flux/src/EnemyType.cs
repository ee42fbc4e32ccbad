/// <summary>
/// Kinds of enemy, used by spawners, achievements and damage; LastEnemyType marks "unset".
/// </summary>
public enum EnemyType
{
	Legionary,
	Optio,
	Decurions,
	Auxiliary,
	AuxiliarySword,
	AuxiliaryDual,
	AuxiliaryCenturion,
	Cavalry,
	Praefectus,
	PrimusPilus,
	RomanChampion,
	KnifeThrower,
	Tribesman,
	Tribeswoman,
	HammerAndShield,
	TribalArcher,
	TribalCourier,
	LastEnemyType,
}
