SELECT CONCAT('/Equipment/', ID) AS Path, CONCAT('/FacilityAudit/', FacilityAuditID) AS FacilityAudit, CONCAT('/Area?equipmentID=', ID) AS Areas,
	CONCAT('/AuditCurve?equipmentID=', ID) AS AuditCurves, Title, Rank, Content
FROM {0}Equipment
WHERE ID IN (SELECT EquipmentID FROM {0}AreaEquipment WHERE AreaID = @areaID)
