SELECT CONCAT('/Facility/', ID) AS Path, CONCAT('/Address/', AddressID) AS Address, CONCAT('/FacilityAudit?facilityID=', ID) AS FacilityAudits,
	Name, Voltage, UtilitySupplyVoltage
FROM {0}Facility
WHERE ID = @facilityID
